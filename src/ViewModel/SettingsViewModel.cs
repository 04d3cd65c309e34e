/*
 * Drives the settings panel for whichever tree node the main window last selected. The panel edits
 * its own copies of frequency, starting time, scope and the parent flag. These reach the node only
 * when ApplyChanges runs UpdateGapSettings, and UpdateUIValues copies the node's values back after
 * each change so the panel shows what was stored. RestoreDefaults applies the values in
 * DefaultSettings, and RestoreParentSettings copies the parent node's values; all three commands
 * expect a node to have been assigned first.
 */
using GapFillUI.Model;
using Valmebex.MVVM;
using DalleRex.GapFill;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace DalleRex.GapFillUI.ViewModel
{
    public class SettingsViewModel : GapFillBaseViewModel
    {

        #region members

        /// <summary>
        /// The node being edited; null until AssignSettings is called.
        /// </summary>
        private DatabaseItemViewModel m_CurrentSettings;

        /// <summary>
        /// Starts as a new AutoGapSettings; the main window replaces it with the first root's
        /// settings once the tree is built.
        /// </summary>
        private AutoGapSettings m_DefaultSettings;

        static List<TimeSpan> m_FrequencyOptions;

        private static List<TimeSpan> m_ScopeOptions;

        //Values to update and read in the UI

        private TimeSpan m_UIFrequency;

        private DateTime m_UIStartingTime;

        private TimeSpan m_UIScope;

        private bool m_UIParentSettings;

        private bool m_ManualTemplate;

        #endregion //members

        #region constructor

        public SettingsViewModel()
        {
            m_DefaultSettings = new AutoGapSettings();
        }

        #endregion // Constructor

        #region Properties

        public bool ManualTemplate
        {
            get
            {
                return m_ManualTemplate;
            }
            set
            {
                m_ManualTemplate = value;
                OnPropertyChanged("ManualTemplate");
            }
        }
        public AutoGapSettings DefaultSettings
        {
            get
            {
                return m_DefaultSettings;
            }
            set
            {
                m_DefaultSettings = value;
            }
        }

        /// <summary>
        /// True only for a node with no parent, that is a tree root.
        /// </summary>
        public bool isDefaultSettings
        {
            get
            {
                return m_CurrentSettings != null && m_CurrentSettings.ParentItemViewModel == null;
            }
        }

        public TimeSpan Frequency
        {
            get { return m_UIFrequency; }
            set
            {
                m_UIFrequency = value;
                OnPropertyChanged("Frequency");
            }
        }

        public DateTime StartingTime
        {
            get { return m_UIStartingTime; }
            set
            {
                m_UIStartingTime = value;
                OnPropertyChanged("StartingTime");
            }
        }

        public TimeSpan Scope
        {
            get { return m_UIScope; }
            set
            {
                m_UIScope = value;
                OnPropertyChanged("Scope");
            }
        }

        /// <summary>
        /// Derived from Scope: today minus the scope, cut to the date. Example: a scope of 5 days
        /// gives the date five days before today. Setting it stores today minus that date as the
        /// scope, but raises only StartDate, not Scope.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                return DateTime.Today.AddTicks(-m_UIScope.Ticks).Date;
            }
            set
            {
                m_UIScope = DateTime.Today.Subtract(value.Date);
                OnPropertyChanged("StartDate");
            }
        }

        public DateTime MaxDate
        {

            get
            {
                return DateTime.Today.Date;
            }
        }

        public bool IsParentSettings
        {
            get
            {
                return m_UIParentSettings;
            }
            set
            {
                m_UIParentSettings = value;
                OnPropertyChanged("IsParentSettings");
            }
        }

        public bool ItemIsSelected
        {
            get
            {
                return m_CurrentSettings != null;
            }
        }

        /// <summary>
        /// Built once on first read: 12 hours, then 1 to 7 days in one-day steps, eight entries in
        /// all.
        /// </summary>
        public static List<TimeSpan> FrequencyOptions
        {
            get
            {
                if (m_FrequencyOptions == null)
                {
                    m_FrequencyOptions = new List<TimeSpan>();
                    m_FrequencyOptions.Add(TimeSpan.FromHours(12));
                    TimeSpan daySpan = TimeSpan.FromDays(1);

                    for (TimeSpan ii = daySpan; ii < TimeSpan.FromDays(8); ii = ii.Add(daySpan))
                    {
                        m_FrequencyOptions.Add(ii);
                    }
                }
                return m_FrequencyOptions;
            }


        }

        /// <summary>
        /// Built once on first read: 3 days up to 32 days in one-day steps, thirty entries in all.
        /// </summary>
        public static List<TimeSpan> ScopeOptions
        {
            get
            {
                if (m_ScopeOptions == null)
                {
                    m_ScopeOptions = new List<TimeSpan>();
                    TimeSpan daySpan = TimeSpan.FromDays(1);
                    //Start scope at three days min 3 days max 1 month
                    for (TimeSpan ii = TimeSpan.FromDays(3); ii < TimeSpan.FromDays(33); ii = ii.Add(daySpan))
                    {
                        m_ScopeOptions.Add(ii);
                    }
                }
                return m_ScopeOptions;
            }
        }

        #endregion

        #region Commands

        public ICommand ApplyChanges
        {
            get
            {
                return new RelayCommand(
                    param => ApplySettingsChanges());
            }
        }

        public ICommand RestoreDefaults
        {
            get
            {
                return new RelayCommand(
                    param => RestoreDefaultsSettings());
            }
        }

        public ICommand RestoreParentSettings
        {
            get
            {
                return new RelayCommand(
                       param => SetParentSettings());
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing unless the panel's parent flag is set; otherwise the node takes its
        /// parent's values and the panel reloads them.
        /// </summary>
        private void SetParentSettings()
        {
            if (m_UIParentSettings == true)
            {
                m_CurrentSettings.UseBaseSettings();
                UpdateUIValues();
            }
        }

        /// <summary>
        /// For a node whose PWObject has children, the user chooses whether to force the new values
        /// on every descendant; answering No still updates descendants that inherit. A node without
        /// children is never asked and is forced. ParentSettings is recomputed, so the panel is
        /// reloaded and isDefaultSettings is raised.
        /// </summary>
        private void ApplySettingsChanges()
        {

            bool bForceOverride = true;
            if (m_CurrentSettings.AssignedPWObject.Children.Count > 0)
            {
                MessageBoxResult bResult = MessageBox.Show(Resources.srDoYouWantOverride, Resources.srAutoGapFill, MessageBoxButton.YesNo);
                bForceOverride = (bResult == MessageBoxResult.Yes);
            }
            m_CurrentSettings.UpdateGapSettings(Frequency, StartingTime, Scope, true, bForceOverride, true);
            UpdateUIValues();
            OnPropertyChanged("isDefaultSettings");
        }

        /// <summary>
        /// Loads the defaults into the panel fields first, because ApplySettingsChanges reads its
        /// values from them; the override prompt can appear just as for a manual apply.
        /// </summary>
        private void RestoreDefaultsSettings()
        {
            Frequency = m_DefaultSettings.Frequency;
            StartingTime = m_DefaultSettings.StartingTime;
            Scope = m_DefaultSettings.Scope;
            ApplySettingsChanges();
            UpdateUIValues();
        }

        /// <summary>
        /// Needs m_CurrentSettings to be set; it overwrites any edits in the panel that were not
        /// applied.
        /// </summary>
        private void UpdateUIValues()
        {
            Frequency = m_CurrentSettings.GapSettings.Frequency;
            StartingTime = m_CurrentSettings.GapSettings.StartingTime;
            Scope = m_CurrentSettings.GapSettings.Scope;
            IsParentSettings = m_CurrentSettings.GapSettings.ParentSettings;
        }

        /// <summary>
        /// Called by the main window on each selection; switches the edited node and discards
        /// unapplied panel edits by reloading the node's values.
        /// </summary>
        public void AssignSettings(ref DatabaseItemViewModel a_selectedItem)
        {
            m_CurrentSettings=a_selectedItem;

            UpdateUIValues();

            OnPropertyChanged("isDefaultSettings");
            OnPropertyChanged("ItemIsSelected");
   
        }


        #endregion
    }
}
