// Stand-in for Valmebex.Utilities.ConfigFile: the XML config file (config.xml) in the folder of the
// database, one element a part of the program under its root.
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Valmebex.Utilities
{
    public class ConfigFile
    {
        private const string CONFIG_FILE_NAME = "config.xml";
        private const string XML_ROOT = "Config";

        // Writers in other instances and threads take turns to read and save the file.
        private static readonly object s_FileLock = new object();

        private string m_FileName;
        private XmlDocument m_Document;

        public ConfigFile(string a_Location)
        {
            m_FileName = Path.Combine(a_Location, CONFIG_FILE_NAME);
            m_Document = Load();
        }

        private XmlDocument Load()
        {
            XmlDocument document = new XmlDocument();
            lock (s_FileLock)
            {
                if (File.Exists(m_FileName))
                    document.Load(m_FileName);
                else
                    document.AppendChild(document.CreateElement(XML_ROOT));
            }
            return document;
        }

        /// <summary>
        /// The children of the element, or null when the file has no such element.
        /// </summary>
        public XmlNodeList GetXMLChildNodes(string a_Element)
        {
            XmlElement element = m_Document.DocumentElement[a_Element];
            return element == null ? null : element.ChildNodes;
        }

        /// <summary>
        /// The element, made when the file has none yet.
        /// </summary>
        public XmlElement GetXMLElement(string a_Element)
        {
            return m_Document.DocumentElement[a_Element] ?? (XmlElement)m_Document.DocumentElement.AppendChild(m_Document.CreateElement(a_Element));
        }

        public XmlElement CreateElement(string a_Name)
        {
            return m_Document.CreateElement(a_Name);
        }

        public XmlAttribute CreateAttribute(string a_Name)
        {
            return m_Document.CreateAttribute(a_Name);
        }

        public bool GetBoolean(string a_Element, string a_Attribute, bool a_Default)
        {
            XmlElement element = m_Document.DocumentElement[a_Element];
            bool value;
            if (element == null || !bool.TryParse(element.GetAttribute(a_Attribute), out value))
                return a_Default;
            return value;
        }

        public void SetBoolean(string a_Element, string a_Attribute, bool a_Value)
        {
            SetAttribute(a_Element, a_Attribute, a_Value.ToString());
        }

        public void SetDateTime(string a_Element, string a_Attribute, DateTime a_Value)
        {
            SetAttribute(a_Element, a_Attribute, a_Value.ToString(DateTimeFormatInfo.InvariantInfo));
        }

        private void SetAttribute(string a_Element, string a_Attribute, string a_Value)
        {
            XmlElement element = GetXMLElement(a_Element);
            element.SetAttribute(a_Attribute, a_Value);
            SetXMLElement(element);
        }

        /// <summary>
        /// Writes the element into the file as it is now, in place of the one of that name, and
        /// saves it; the other elements stay as other writers left them.
        /// </summary>
        public void SetXMLElement(XmlElement a_Element)
        {
            lock (s_FileLock)
            {
                XmlDocument document = Load();
                XmlNode element = document.ImportNode(a_Element, true);
                XmlElement old = document.DocumentElement[a_Element.Name];
                if (old != null)
                    document.DocumentElement.ReplaceChild(element, old);
                else
                    document.DocumentElement.AppendChild(element);
                document.Save(m_FileName);
            }
        }
    }
}
