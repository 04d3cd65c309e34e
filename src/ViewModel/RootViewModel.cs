/*
 * A tree node with children, built either from a PWObject hierarchy or by copying the checked part
 * of another tree. When built from PWObjects it keeps children that pass the core's
 * ValidLoggingFunction check as leaves, and branches with such a child somewhere beneath them as
 * nested roots. It fills in the base class's check-state hooks: a definite state is pushed to
 * every child, and a child's change makes this node recompute its own state from all its children.
 * Settings changes cascade to each child, which takes them in full or only in part depending on
 * ParentSettings and forceUpdate.
 */
using GapFillUI.Model;
using Valmebex.MVVM;
using DalleRex.CommonData;
using DalleRex.GapFill;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalleRex.GapFillUI.ViewModel
{
    public class RootViewModel : DatabaseItemViewModel
    {
        #region Members

        private ObservableCollection<DatabaseItemViewModel> m_Children;

        /// <summary>
        /// Taken from the core by the PWObject constructor and read by HasData.
        /// </summary>
        private List<string> m_AllowedLoggerFamilies;

        #endregion //Members

        #region Properties

        public ObservableCollection<DatabaseItemViewModel> Children
        {
            get { return m_Children; }
            set { m_Children = value; }
        }

        #endregion // Properties

        #region constructor

        /// <summary>
        /// Copies recursively only children whose IsChecked is true or null, keeping each one's
        /// leaf or root kind; unchecked children are left out, and the children of a nested root
        /// are filtered the same way.
        /// </summary>
        public RootViewModel(DatabaseItemViewModel dbItem, DatabaseItemViewModel a_ParentItemViewModel): base(dbItem,a_ParentItemViewModel)
        {
            m_Children = new ObservableCollection<DatabaseItemViewModel>();
            if (dbItem is RootViewModel)
            {
                foreach (DatabaseItemViewModel childItem in (dbItem as RootViewModel).Children)
                {
                    if (childItem.IsChecked != false)
                    {
                        if (childItem is LeafViewModel)
                        {
                            m_Children.Add(new LeafViewModel(childItem, this));
                        }
                        else
                        {
                            m_Children.Add(new RootViewModel(childItem, this));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// A top-level root with no parent, so its settings start as not inheriting.
        /// </summary>
        public RootViewModel(PWObject a_Root, Action<DatabaseItemViewModel> a_UpdateSupportVMDelegate, Action<DatabaseItemViewModel> a_AssignSettingsDelegate, GapFillCore a_GapFillCore)
            : this(a_Root, a_UpdateSupportVMDelegate, null, a_AssignSettingsDelegate, a_GapFillCore)
        {
        }

        public RootViewModel(PWObject a_Root, Action<DatabaseItemViewModel> a_UpdateSupportVMDelegate, DatabaseItemViewModel a_ParentItem, Action<DatabaseItemViewModel> a_AssignSettingsDelegate, GapFillCore a_GapFillCore)
            : base(
            a_Root,
            a_UpdateSupportVMDelegate,
            a_ParentItem, false, a_AssignSettingsDelegate,a_GapFillCore.SettingsList)
        {
            m_AllowedLoggerFamilies = a_GapFillCore.AllowedLoggerFamilies;
            AddChildren(a_AssignSettingsDelegate, a_GapFillCore);
        }

        /// <summary>
        /// Children that pass ValidLoggingFunction become leaves. Others become nested roots only
        /// if IsParent accepts their type and HasData finds a qualifying descendant; all the rest
        /// are skipped.
        /// </summary>
        private void AddChildren(Action<DatabaseItemViewModel> a_AssignSettingsDelegate, GapFillCore a_GapFillCore)
        {
            
            m_Children = new ObservableCollection<DatabaseItemViewModel>();

            if (AssignedPWObject.Children.Count > 0)
            {
                foreach (PWObject childPWObject in AssignedPWObject.Children)
                {
                    if (a_GapFillCore.ValidLoggingFunction(childPWObject))
                    {
                        m_Children.Add(new LeafViewModel(childPWObject, m_UpdateSupportVMDelegate, this, a_AssignSettingsDelegate, a_GapFillCore.SettingsList));
                    }
                    else if (IsParent(childPWObject.DataObjectType) && HasData(childPWObject, a_GapFillCore))
                    {
                        m_Children.Add(new RootViewModel(childPWObject, m_UpdateSupportVMDelegate, this, a_AssignSettingsDelegate, a_GapFillCore));
                    }
                }
            }
        }

        private bool HasData(PWObject selectedPWObject, GapFillCore a_GapFillCore)
        {
            // A site is pruned with its whole subtree when it has no phone number or its logger
            // family is not in the core's allowed list.
            if (selectedPWObject.IsSite() && (string.IsNullOrEmpty(selectedPWObject.PhoneNumber) == true || m_AllowedLoggerFamilies.Contains(selectedPWObject.LoggerFamily) == false))
            {
                return false;
            }
            // Depth-first search that stops at the first descendant passing ValidLoggingFunction;
            // an object with no children gives false. Non-site objects skip the site test, but it
            // still applies to any site found below them.
            if (selectedPWObject.Children.Count > 0)
            {
                foreach (PWObject childPWObject in selectedPWObject.Children)
                {
                    if (a_GapFillCore.ValidLoggingFunction(childPWObject))
                    {
                        return true;
                    }
                    else if (HasData(childPWObject, a_GapFillCore))
                    {
                        return true;
                    }
                }
            }
            return false;

        }



        /// <summary>
        /// Passes updateParent false so that children do not each call VerifyCheckState on this
        /// node while the loop runs; a null state is not pushed down.
        /// </summary>
        public override void  UpdateChildren(bool updateChildren)
        {
            if (updateChildren && m_isChecked.HasValue)
            {
                foreach (DatabaseItemViewModel childItem in this.Children)
                {
                    childItem.SetIsChecked(m_isChecked, true, false);
                }
            }
        }

        /// <summary>
        /// Example: children true, true give true; children true, false give null and set
        /// IsThreeState. The result is set with updateChildren false so it does not overwrite the
        /// differing children, and with updateParent true so ancestors recompute in turn.
        /// </summary>
        public override void VerifyCheckState()
        {
           bool? firstItemCheckedState;
           firstItemCheckedState = Children[0].IsChecked;
           for (int i = 1; i < Children.Count; i++)
           {
                if (Children[i].IsChecked != firstItemCheckedState)
                {
                    firstItemCheckedState = null;
                    break;
                }

            }
            if (!firstItemCheckedState.HasValue)
            {
                IsThreeState = true;
            }
            else
            {
                IsThreeState = false;
            }
            this.SetIsChecked(firstItemCheckedState, false, true);

        }

        #endregion

        #region Gap Settings

        /// <summary>
        /// A child takes all three values when forced or when it inherits from this node; otherwise
        /// it goes through the non-updateCurrent branch of UpdateGapSettings. Example: with
        /// forceUpdate false, an inheriting child gets the new frequency, time and scope, while a
        /// non-inheriting child keeps its frequency and scope. Either way the child cascades to its
        /// own children.
        /// </summary>
        public override void UpdateChildrenSettings( TimeSpan newFrequency, DateTime newStartingTime, TimeSpan newScope, bool forceUpdate, bool checkParent)
        {

            foreach (DatabaseItemViewModel childItem in Children)
            {
                bool updateChildren = forceUpdate || childItem.GapSettings.ParentSettings;
                childItem.UpdateGapSettings(newFrequency, newStartingTime, newScope, updateChildren, forceUpdate, checkParent);
            }
        }

        #endregion
    }

}
