/*
 * Backs one node of the database tree by wrapping the gap settings for one PWObject, a nullable
 * check state and a selection flag. Checking a node calls UpdateChildren to push the state down,
 * then the parent's VerifyCheckState to work the state out upward; both hooks are empty here and
 * are filled in by node types that have children. Selecting a node hands it to a delegate given at
 * construction. Settings edits go through UpdateGapSettings, which writes this node, cascades
 * through UpdateChildrenSettings and can then recheck whether the node still matches its parent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DalleRex.CommonData;
using DalleRex.GapFill;
using Valmebex.MVVM;

namespace DalleRex.GapFillUI.ViewModel
{
    public class DatabaseItemViewModel : GapFillBaseViewModel
    {

        #region Members

        protected AutoGapSettings m_GapSettings;
        protected DatabaseItemViewModel m_ParentItemViewModel;

        /// <summary>
        /// Null means the node's children disagree; RootViewModel's VerifyCheckState produces that
        /// value.
        /// </summary>
        protected bool? m_isChecked = false;
        private bool m_isThreeState = false;
        private bool m_IsSelected;

        /// <summary>
        /// Called with this node whenever IsSelected becomes true; nodes made by the copy
        /// constructor share the delegate of their source.
        /// </summary>
        protected Action<DatabaseItemViewModel> m_UpdateSupportVMDelegate;

        #endregion //Members

        #region Properties


        public bool? IsChecked
        {
            get { return m_isChecked; }
            set { this.SetIsChecked(value, true, true); }
        }

        /// <summary>
        /// The early return on an unchanged value ends the upward walk. Each parent's
        /// VerifyCheckState calls SetIsChecked on itself, so the chain stops at the first ancestor
        /// whose state does not change, or at the root, which has no parent. Children and parent
        /// are updated before IsChecked is raised for this node.
        /// </summary>
        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == m_isChecked) {
                return;
            }

            // A definite value leaves the mixed state; a null value keeps whatever IsThreeState
            // the caller set beforehand.
            if (value.HasValue && this.IsThreeState) {
                this.IsThreeState = false;
            }
            m_isChecked = value;
            this.UpdateChildren(updateChildren);
            if (updateParent && m_ParentItemViewModel != null) {
                m_ParentItemViewModel.VerifyCheckState();
            }
            this.OnPropertyChanged("IsChecked");
        }

        public virtual void VerifyCheckState()
        {
        }

        public virtual void UpdateChildren(bool updateChildren)
        {
        }

        public PWObject AssignedPWObject
        {
            get
            {
                return m_GapSettings.PwSettingsObject;
            }
        }

        public bool IsThreeState
        {
            get { return m_isThreeState; }
            set
            {
                m_isThreeState = value;
                this.OnPropertyChanged("IsThreeState");
            }
        }

        public bool IsSelected
        {
            get { return m_IsSelected; }

            set
            {
                m_IsSelected = value;

                // Only selecting notifies the delegate; deselecting just raises the property
                // change.
                if (m_IsSelected == true) {
                    m_UpdateSupportVMDelegate(this);
                }
                this.OnPropertyChanged("IsSelected");
            }
        }

        public DatabaseItemViewModel ParentItemViewModel
        {
            get { return m_ParentItemViewModel; }
            set { m_ParentItemViewModel = value; }
        }

        public string SiteName
        {
            get
            {
                return m_GapSettings.PwSettingsObject.Name;
            }
        }

        public AutoGapSettings GapSettings
        {
            get
            {
                return m_GapSettings;
            }

            set
            {
                m_GapSettings = value;
            }
        }

        #endregion // Properties

        #region constructor

        /// <summary>
        /// Copies a node into another tree: the settings are cloned, but the PWObject and selection
        /// delegate come from the source, and the copy starts unchecked whatever the source's
        /// state.
        /// </summary>
        public DatabaseItemViewModel(DatabaseItemViewModel dbItem, DatabaseItemViewModel a_ParentItemViewModel)
        {

            m_GapSettings = dbItem.GapSettings.Clone(dbItem.GapSettings.ParentSettings);
            m_GapSettings.PwSettingsObject = dbItem.m_GapSettings.PwSettingsObject;
            m_ParentItemViewModel = a_ParentItemViewModel;
            m_isChecked = false;
            m_UpdateSupportVMDelegate = dbItem.m_UpdateSupportVMDelegate;

        }

        /// <summary>
        /// Builds a node from a PWObject with new settings, marked as inheriting only when a parent
        /// is given. If FindAndCopy reports a match in the saved settings list, the assign delegate
        /// is called with this node once its settings are filled in.
        /// </summary>
        public DatabaseItemViewModel(PWObject a_PWObject, Action<DatabaseItemViewModel> a_UpdateSupportVMDelegate, DatabaseItemViewModel a_ParentItemViewModel, bool bSelected, Action<DatabaseItemViewModel> a_AssignSettingsDelegate, List<AutoGapSettings> a_SettingsList)
        {
            m_GapSettings = new AutoGapSettings();
            m_GapSettings.PwSettingsObject = a_PWObject;
            m_isThreeState = false;

            m_ParentItemViewModel = a_ParentItemViewModel;
            m_GapSettings.ParentSettings = m_ParentItemViewModel != null;

            m_UpdateSupportVMDelegate = a_UpdateSupportVMDelegate;

            if(this.GapSettings.FindAndCopy(a_SettingsList))
            {
                a_AssignSettingsDelegate(this);
            }            

        }

        /// <summary>
        /// Returns true only for Subnet, Data, Site and Server; the result depends on the argument
        /// alone, not on this node.
        /// </summary>
        public bool IsParent(ObjectType selectedPWObjectType)
        {
          return (selectedPWObjectType == ObjectType.Subnet || selectedPWObjectType == ObjectType.Data || selectedPWObjectType == ObjectType.Site || selectedPWObjectType == ObjectType.Server);
        }

        #endregion

        #region Gap Settings

        /// <summary>
        /// Reapplies this node's own values to itself and to children that inherit, without forcing
        /// and without rechecking the parent link.
        /// </summary>
        public void UpdateGapSettings()
        {
            this.UpdateGapSettings(m_GapSettings.Frequency, m_GapSettings.StartingTime, m_GapSettings.Scope,true, false, false);
       }

        /// <summary>
        /// With updateCurrent all three values are replaced; otherwise, only when IsHoursFrequency
        /// is false, newStartingTime goes through AssignTimeOnly and frequency and scope stay. The
        /// node's resulting values, not the arguments, are passed on to its children. With
        /// checkParent, ParentSettings is recomputed after the cascade: it is true only while the
        /// settings equal the parent's, and a node without a parent gets false.
        /// </summary>
        public void UpdateGapSettings(TimeSpan newFrequency, DateTime newStartingTime, TimeSpan newScope, bool updateCurrent, bool forceUpdate, bool checkParent)
        {

            if(updateCurrent)
            {
                m_GapSettings.Frequency = newFrequency;
                m_GapSettings.Scope = newScope;
                m_GapSettings.StartingTime = newStartingTime;
            }
            else if (m_GapSettings.IsHoursFrequency == false)
            {
                m_GapSettings.AssignTimeOnly(newStartingTime);
            }
            this.UpdateChildrenSettings(m_GapSettings.Frequency, m_GapSettings.StartingTime, m_GapSettings.Scope,forceUpdate, checkParent);
            if (checkParent)
            {
                if (m_ParentItemViewModel != null)
                {
                    m_GapSettings.ParentSettings = this.GapSettings.EqualsBaseSettings(this.ParentItemViewModel.GapSettings);
                }
                else
                {
                    m_GapSettings.ParentSettings = false;
                }
            }

        }

        /// <summary>
        /// Empty for nodes without children; RootViewModel overrides it to cascade.
        /// </summary>
        public virtual void UpdateChildrenSettings(TimeSpan newFrequency, DateTime newStartingTime, TimeSpan newScope, bool forceUpdate, bool checkParent)
        {
        }

        /// <summary>
        /// Needs a parent, whose settings are read directly. Copies them only when they differ,
        /// with checkParent set so ParentSettings is recomputed from the comparison afterwards.
        /// </summary>
        public void UseBaseSettings()
        {
            if (m_GapSettings.EqualsBaseSettings(m_ParentItemViewModel.GapSettings) == false)
            { 
                 this.UpdateGapSettings(m_ParentItemViewModel.GapSettings.Frequency, m_ParentItemViewModel.GapSettings.StartingTime, m_ParentItemViewModel.GapSettings.Scope, true, false, true);
            }
        }
        #endregion

    }
}
