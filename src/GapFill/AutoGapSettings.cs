using System;
using System.Collections.Generic;
using DalleRex.CommonData;

namespace DalleRex.GapFill
{
    /// <summary>
    /// The gap-fill settings of one database object: how often gaps are filled, from what time, and
    /// how far back they are looked for. An entry with ParentSettings takes them from the nearest
    /// ancestor entry that has its own.
    /// </summary>
    public class AutoGapSettings
    {
        #region Private Attributes

        bool? m_Selected = true;
        PWObject m_PwSettingsObject;
        bool m_ParentSettings;
        TimeSpan m_Frequency;
        DateTime m_StartingTime;
        TimeSpan m_Scope;
        DateTime m_LastAutoGapDate;
        SortedDictionary<DateTime, int> m_GapStatistics = new SortedDictionary<DateTime, int>();

        #endregion Private Attributes

        #region Constructors

        /// <summary>
        /// Every day at 00:00, looking seven days back.
        /// </summary>
        public AutoGapSettings()
            : this(TimeSpan.FromDays(1), DateTime.Today, TimeSpan.FromDays(7), null, false)
        {
        }

        public AutoGapSettings(TimeSpan a_Frequency, DateTime a_StartingTime, TimeSpan a_Scope, PWObject a_PwSettingsObject, bool a_ParentSettings)
        {
            m_Frequency = a_Frequency;
            m_StartingTime = a_StartingTime;
            m_Scope = a_Scope;
            m_PwSettingsObject = a_PwSettingsObject;
            m_ParentSettings = a_ParentSettings;
        }

        #endregion Constructors

        #region Properties

        public bool? Selected
        {
            get { return m_Selected; }
            set { m_Selected = value; }
        }

        public PWObject PwSettingsObject
        {
            get { return m_PwSettingsObject; }
            set { m_PwSettingsObject = value; }
        }

        public bool ParentSettings
        {
            get { return m_ParentSettings; }
            set { m_ParentSettings = value; }
        }

        public TimeSpan Frequency
        {
            get { return m_Frequency; }
            set { m_Frequency = value; }
        }

        public DateTime StartingTime
        {
            get { return m_StartingTime; }
            set { m_StartingTime = value; }
        }

        public TimeSpan Scope
        {
            get { return m_Scope; }
            set { m_Scope = value; }
        }

        public bool IsHoursFrequency
        {
            get { return m_Frequency < TimeSpan.FromDays(1); }
        }

        /// <summary>
        /// When gaps were last filled automatically; DateTime.MinValue when never.
        /// </summary>
        public DateTime LastAutoGapDate
        {
            get { return m_LastAutoGapDate; }
        }

        /// <summary>
        /// Messages sent a day, in date order.
        /// </summary>
        public SortedDictionary<DateTime, int> GapStatistics
        {
            get { return m_GapStatistics; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Keeps the date of the starting time and takes the time of day from a_Time.
        /// </summary>
        public void AssignTimeOnly(DateTime a_Time)
        {
            m_StartingTime = m_StartingTime.Date.Add(a_Time.TimeOfDay);
        }

        public bool EqualsBaseSettings(AutoGapSettings a_Settings)
        {
            return m_Frequency == a_Settings.Frequency && m_StartingTime == a_Settings.StartingTime && m_Scope == a_Settings.Scope;
        }

        /// <summary>
        /// A copy of the frequency, starting time and scope, for no object yet.
        /// </summary>
        public AutoGapSettings Clone(bool a_ParentSettings)
        {
            return new AutoGapSettings(m_Frequency, m_StartingTime, m_Scope, null, a_ParentSettings);
        }

        /// <summary>
        /// Takes the saved entry of the same object: its selection, ParentSettings and last auto gap
        /// date, and its frequency, time and scope when it has its own. False when there is none.
        /// </summary>
        public bool FindAndCopy(List<AutoGapSettings> a_SettingsList)
        {
            AutoGapSettings saved = a_SettingsList.Find(p => p.PwSettingsObject == m_PwSettingsObject);
            if (saved == null)
                return false;

            m_Selected = saved.Selected;
            m_ParentSettings = saved.ParentSettings;
            m_LastAutoGapDate = saved.LastAutoGapDate;
            if (!saved.ParentSettings)
            {
                m_Frequency = saved.Frequency;
                m_StartingTime = saved.StartingTime;
                m_Scope = saved.Scope;
            }
            return true;
        }

        /// <summary>
        /// True stamps now; false clears the date, so that the next run looks through the whole
        /// scope.
        /// </summary>
        public void SetLastAutoGapDate(bool a_Stamp)
        {
            m_LastAutoGapDate = a_Stamp ? DateTime.Now : DateTime.MinValue;
        }

        #endregion Methods
    }
}
