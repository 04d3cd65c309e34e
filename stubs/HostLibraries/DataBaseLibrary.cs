// Stand-in for the host application's DalleRex.DataBaseLibrary: the database of objects, loaded from
// a database file (plain XML), with only the members that are called.
//
// <Database>
//   <Object name="Network" type="Root">
//     <Object name="Site 1" type="Site" phone="555 0101" family="LoggerA">
//       <Object name="Flow" type="LoggingFunction" interval="00:15:00">
//         <Records from="2026-12-01T00:00:00" to="2026-12-02T00:00:00" />
//
// Records stand for one record every logging interval from one time to the other.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
    public class DataBaseBuildEventArgs : EventArgs
    {
    }

    public class PWObjectEventArgs : EventArgs
    {
        public PWObjectEventArgs(PWObject a_PWObject)
        {
            PWObject = a_PWObject;
        }

        public PWObject PWObject { get; private set; }
    }

    public class RenamePWObjectEventArgs : PWObjectEventArgs
    {
        public RenamePWObjectEventArgs(PWObject a_PWObject)
            : base(a_PWObject)
        {
        }
    }

    public delegate void BuildDatabaseFinishEventHandler(object sender, DataBaseBuildEventArgs e);
    public delegate void RenamePWObjectEventHandler(object sender, RenamePWObjectEventArgs e);
    public delegate void RemovePWObjectEventHandler(object sender, PWObjectEventArgs e);

    public class DataBase
    {
        private PWObject m_RootPWObject;
        private string m_DataBaseLocation;
        private Dictionary<PWObject, List<DateTime>> m_Records = new Dictionary<PWObject, List<DateTime>>();

        public event BuildDatabaseFinishEventHandler OnBuildDatabaseFinishEventHandler;
        public event RenamePWObjectEventHandler OnRenamePWObjectEventHandler;
        public event RemovePWObjectEventHandler OnRemovePWObjectEventHandler;

        public DataBase(string a_FileName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(a_FileName);
            m_DataBaseLocation = Path.GetDirectoryName(Path.GetFullPath(a_FileName));
            m_RootPWObject = LoadObject(document.DocumentElement["Object"], null);
        }

        public PWObject RootPWObject
        {
            get { return m_RootPWObject; }
        }

        /// <summary>
        /// The folder of the database file, where its config file goes.
        /// </summary>
        public string DataBaseLocation
        {
            get { return m_DataBaseLocation; }
        }

        private PWObject LoadObject(XmlElement a_Element, PWObject a_Parent)
        {
            PWObject pwObject = new PWObject(a_Element.GetAttribute("name"), (ObjectType)Enum.Parse(typeof(ObjectType), a_Element.GetAttribute("type")), a_Parent);
            pwObject.PhoneNumber = a_Element.GetAttribute("phone");
            pwObject.LoggerFamily = a_Element.GetAttribute("family");
            if (a_Element.HasAttribute("interval"))
                pwObject.LoggingInterval = TimeSpan.Parse(a_Element.GetAttribute("interval"), CultureInfo.InvariantCulture);

            List<DateTime> records = new List<DateTime>();
            foreach (XmlElement child in a_Element.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == "Object")
                {
                    pwObject.Children.Add(LoadObject(child, pwObject));
                }
                else if (child.Name == "Records")
                {
                    DateTime to = DateTime.Parse(child.GetAttribute("to"), CultureInfo.InvariantCulture);
                    for (DateTime time = DateTime.Parse(child.GetAttribute("from"), CultureInfo.InvariantCulture); time <= to; time += pwObject.LoggingInterval)
                        records.Add(time);
                }
            }
            records.Sort();
            m_Records.Add(pwObject, records);
            return pwObject;
        }

        /// <summary>
        /// Tells the plug-ins that the database is built.
        /// </summary>
        public void Build()
        {
            if (OnBuildDatabaseFinishEventHandler != null)
                OnBuildDatabaseFinishEventHandler(this, new DataBaseBuildEventArgs());
        }

        public void Rename(PWObject a_PWObject, string a_NewName)
        {
            a_PWObject.Name = a_NewName;
            if (OnRenamePWObjectEventHandler != null)
                OnRenamePWObjectEventHandler(this, new RenamePWObjectEventArgs(a_PWObject));
        }

        /// <summary>
        /// Removes the object and tells the plug-ins of it and of each object under it, which leave
        /// the database with it.
        /// </summary>
        public void Remove(PWObject a_PWObject)
        {
            a_PWObject.Parent.Children.Remove(a_PWObject);
            RaiseRemoved(a_PWObject);
        }

        private void RaiseRemoved(PWObject a_PWObject)
        {
            if (OnRemovePWObjectEventHandler != null)
                OnRemovePWObjectEventHandler(this, new PWObjectEventArgs(a_PWObject));
            foreach (PWObject child in a_PWObject.Children)
                RaiseRemoved(child);
        }

        /// <summary>
        /// The first object with that name and type at or under a_Parent, or under the root when
        /// a_Parent is null; null when there is none.
        /// </summary>
        public PWObject FindObject(string a_Name, ObjectType a_Type, PWObject a_Parent, bool a_IgnoreCase)
        {
            PWObject start = a_Parent ?? m_RootPWObject;
            if (start.DataObjectType == a_Type && string.Compare(start.Name, a_Name, a_IgnoreCase) == 0)
                return start;
            foreach (PWObject child in start.Children)
            {
                PWObject found = FindObject(a_Name, a_Type, child, a_IgnoreCase);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The times of a logging function's records from a_From to a_To, in order.
        /// </summary>
        public List<DateTime> GetRecordTimes(PWObject a_LoggingFunction, DateTime a_From, DateTime a_To)
        {
            return m_Records[a_LoggingFunction].FindAll(time => time >= a_From && time <= a_To);
        }
    }
}
