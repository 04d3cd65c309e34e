using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using Valmebex.Utilities;

using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.Messages;

namespace DalleRex.GapFill
{
    /// <summary>
    /// Finds the gaps in the records of the database's logging functions and asks for them again
    /// through SendGapRequest, one request a site; counts the messages sent a site and day in the
    /// config file.
    /// </summary>
    public class GapFillCore
    {
        #region Private Attributes

        DataBase m_LocalDatabase;
        List<AutoGapSettings> m_SettingsList = new List<AutoGapSettings>();
        List<string> m_AllowedLoggerFamilies = new List<string>();
        // Scheduled runs count their messages on pool threads, one at a time.
        object m_StatisticsLock = new object();

        #endregion Private Attributes

        public event GapsEventHandler SendGapRequest;

        public GapFillCore(DataBase a_Database)
        {
            m_LocalDatabase = a_Database;
        }

        #region Properties

        public DataBase LocalDatabase
        {
            get { return m_LocalDatabase; }
        }

        public List<AutoGapSettings> SettingsList
        {
            get { return m_SettingsList; }
        }

        public List<string> AllowedLoggerFamilies
        {
            get { return m_AllowedLoggerFamilies; }
        }

        #endregion Properties

        #region Methods

        public void UpdateLoggerList(IEnumerable<string> a_LoggerFamilies)
        {
            m_AllowedLoggerFamilies.Clear();
            m_AllowedLoggerFamilies.AddRange(a_LoggerFamilies);
        }

        /// <summary>
        /// A logging function of a site that has a phone number and an allowed logger family.
        /// </summary>
        public bool ValidLoggingFunction(PWObject a_PWObject)
        {
            PWObject site = a_PWObject.Parent;
            return a_PWObject.IsLoggingFunction() && site != null && site.IsSite()
                && !string.IsNullOrEmpty(site.PhoneNumber) && m_AllowedLoggerFamilies.Contains(site.LoggerFamily);
        }

        /// <summary>
        /// Gives an entry that follows its parent the frequency, starting time and scope of the
        /// entry they come from; false when no entry has them.
        /// </summary>
        public bool GetParentSettings(AutoGapSettings a_Settings)
        {
            AutoGapSettings source = FindSettingsSource(a_Settings);
            if (source == null)
                return false;

            a_Settings.Frequency = source.Frequency;
            a_Settings.StartingTime = source.StartingTime;
            a_Settings.Scope = source.Scope;
            return true;
        }

        /// <summary>
        /// The entry itself when it has its own settings, else the entry of its nearest ancestor
        /// that has its own; null when there is none.
        /// </summary>
        private AutoGapSettings FindSettingsSource(AutoGapSettings a_Settings)
        {
            if (!a_Settings.ParentSettings)
                return a_Settings;

            for (PWObject parent = a_Settings.PwSettingsObject.Parent; parent != null; parent = parent.Parent)
            {
                AutoGapSettings parentSettings = m_SettingsList.Find(p => p.PwSettingsObject == parent && !p.ParentSettings);
                if (parentSettings != null)
                    return parentSettings;
            }
            return null;
        }

        /// <summary>
        /// The scheduled run of one entry. The entry its settings come from is moved on by whole
        /// periods past now before this returns, so that the settings saved next hold the next run.
        /// The gaps since the last run, at most the scope back, are then asked for on a pool thread,
        /// which sets the callback's event when done.
        /// </summary>
        public void FillGapsRequest(GapFillCallback a_Callback)
        {
            AutoGapSettings settings = a_Callback.Settings;
            AutoGapSettings source = FindSettingsSource(settings);
            DateTime now = DateTime.Now;
            if (source.StartingTime <= now && source.Frequency > TimeSpan.Zero)
            {
                source.StartingTime = source.StartingTime.AddTicks(((now - source.StartingTime).Ticks / source.Frequency.Ticks + 1) * source.Frequency.Ticks);
            }

            ThreadPool.QueueUserWorkItem(state =>
            {
                DateTime from = now.Subtract(settings.Scope);
                if (settings.LastAutoGapDate > from)
                    from = settings.LastAutoGapDate;

                Dictionary<PWObject, GapsEventArgs> requests = new Dictionary<PWObject, GapsEventArgs>();
                FindGaps(settings.PwSettingsObject, settings.PwSettingsObject, from, now, requests);
                SendRequests(requests);
                settings.SetLastAutoGapDate(true);
                a_Callback.DoneEvent.Set();
            });
        }

        /// <summary>
        /// The fill asked for from the window: the gaps of each entry's object over its scope up to
        /// now are asked for before this returns. Returns the number of gaps found.
        /// </summary>
        public int FillGapsRequest(List<AutoGapSettings> a_SettingsList)
        {
            DateTime now = DateTime.Now;
            Dictionary<PWObject, GapsEventArgs> requests = new Dictionary<PWObject, GapsEventArgs>();
            foreach (AutoGapSettings settings in a_SettingsList)
            {
                FindGaps(settings.PwSettingsObject, settings.PwSettingsObject, now.Subtract(settings.Scope), now, requests);
            }
            return SendRequests(requests);
        }

        /// <summary>
        /// Adds the gaps of the valid logging functions at or under a_PWObject to the requests of
        /// their sites. Each stretch longer than the logging interval without a record, from a_From
        /// to a_To, is one gap. An object under the entry's that has an entry of its own is left to
        /// that entry.
        /// </summary>
        private void FindGaps(PWObject a_PWObject, PWObject a_EntryObject, DateTime a_From, DateTime a_To, Dictionary<PWObject, GapsEventArgs> a_Requests)
        {
            if (a_PWObject != a_EntryObject && m_SettingsList.Exists(p => p.PwSettingsObject == a_PWObject))
                return;

            if (ValidLoggingFunction(a_PWObject))
            {
                List<DateTime> records = m_LocalDatabase.GetRecordTimes(a_PWObject, a_From, a_To);
                records.Add(a_To);
                DateTime previous = a_From;
                foreach (DateTime record in records)
                {
                    if (record - previous > a_PWObject.LoggingInterval)
                    {
                        GapsEventArgs request;
                        if (!a_Requests.TryGetValue(a_PWObject.Parent, out request))
                        {
                            request = new GapsEventArgs(a_PWObject.Parent);
                            a_Requests.Add(a_PWObject.Parent, request);
                        }
                        request.Gaps.Add(new Gap(a_PWObject, previous, record));
                    }
                    previous = record;
                }
            }

            foreach (PWObject child in a_PWObject.Children)
            {
                FindGaps(child, a_EntryObject, a_From, a_To, a_Requests);
            }
        }

        /// <summary>
        /// Raises SendGapRequest for each site; a sent request adds one message a gap to the site's
        /// count for today. Returns the number of gaps.
        /// </summary>
        private int SendRequests(Dictionary<PWObject, GapsEventArgs> a_Requests)
        {
            int gaps = 0;
            foreach (GapsEventArgs request in a_Requests.Values)
            {
                gaps += request.Gaps.Count;
                GapsEventHandler sendGapRequest = SendGapRequest;
                if (sendGapRequest != null && sendGapRequest(this, request))
                {
                    AddMessagesSent(request.Site, request.Gaps.Count);
                }
            }
            return gaps;
        }

        private void AddMessagesSent(PWObject a_Site, int a_Messages)
        {
            lock (m_StatisticsLock)
            {
                ConfigFile XMLInfo = new ConfigFile(m_LocalDatabase.DataBaseLocation);
                XmlElement statistics = XMLInfo.GetXMLElement(XML_GAP_STATISTICS);
                XmlElement siteNode = FindSiteStatistics(statistics, a_Site);
                if (siteNode == null)
                {
                    siteNode = (XmlElement)statistics.AppendChild(XMLInfo.CreateElement(XML_ELEMENT_SITE));
                    siteNode.SetAttribute(XML_ATTRIBUTE_DESCRIPTION, a_Site.Name);
                    siteNode.SetAttribute(XML_ATTRIBUTE_TYPE, a_Site.DataObjectType.ToString());
                }

                string today = DateTime.Today.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
                XmlElement dayNode = null;
                foreach (XmlElement node in siteNode.ChildNodes)
                {
                    if (node.GetAttribute(XML_ATTRIBUTE_DATE) == today)
                        dayNode = node;
                }
                if (dayNode == null)
                {
                    dayNode = (XmlElement)siteNode.AppendChild(XMLInfo.CreateElement(XML_ELEMENT_SENT));
                    dayNode.SetAttribute(XML_ATTRIBUTE_DATE, today);
                }

                int messages;
                int.TryParse(dayNode.GetAttribute(XML_ATTRIBUTE_MESSAGES), out messages);
                dayNode.SetAttribute(XML_ATTRIBUTE_MESSAGES, (messages + a_Messages).ToString(CultureInfo.InvariantCulture));
                XMLInfo.SetXMLElement(statistics);
            }
        }

        private XmlElement FindSiteStatistics(XmlElement a_Statistics, PWObject a_Site)
        {
            foreach (XmlElement node in a_Statistics.ChildNodes)
            {
                if (node.GetAttribute(XML_ATTRIBUTE_DESCRIPTION) == a_Site.Name && node.GetAttribute(XML_ATTRIBUTE_TYPE) == a_Site.DataObjectType.ToString())
                    return node;
            }
            return null;
        }

        /// <summary>
        /// Settings for the object whose GapStatistics hold the messages sent to it a day.
        /// </summary>
        public AutoGapSettings AssignConfigData(PWObject a_Site)
        {
            AutoGapSettings settings = new AutoGapSettings();
            settings.PwSettingsObject = a_Site;
            XmlElement siteNode = FindSiteStatistics(new ConfigFile(m_LocalDatabase.DataBaseLocation).GetXMLElement(XML_GAP_STATISTICS), a_Site);
            if (siteNode != null)
            {
                foreach (XmlElement dayNode in siteNode.ChildNodes)
                {
                    DateTime date = DateTime.ParseExact(dayNode.GetAttribute(XML_ATTRIBUTE_DATE), DATE_FORMAT, CultureInfo.InvariantCulture);
                    settings.GapStatistics[date] = int.Parse(dayNode.GetAttribute(XML_ATTRIBUTE_MESSAGES), CultureInfo.InvariantCulture);
                }
            }
            return settings;
        }

        #endregion Methods

        #region XML Attributes

        private const string XML_GAP_STATISTICS = "AutoGapStatistics";
        private const string XML_ELEMENT_SITE = "AutoGapObject";
        private const string XML_ELEMENT_SENT = "Sent";
        private const string XML_ATTRIBUTE_DESCRIPTION = "description";
        private const string XML_ATTRIBUTE_TYPE = "type";
        private const string XML_ATTRIBUTE_DATE = "date";
        private const string XML_ATTRIBUTE_MESSAGES = "messages";
        private const string DATE_FORMAT = "yyyy-MM-dd";

        #endregion
    }
}
