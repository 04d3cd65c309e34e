/*
 * Coordinates the gap-fill window: it owns the settings panel, the report panel and two trees, one
 * for automatic gap settings and one for a manual gap fill. The automatic tree is built on a
 * thread-pool thread. After that, IsReady tells the view both trees exist, and GapFillVisible
 * selects the first root, which routes through UpdateSupportViewModel to load both panels for it.
 * Setting GapFillVisible to true rebuilds the manual tree from the checked branches of the
 * automatic one. Saving writes the selected nodes' settings back to the core's SettingsList before
 * CloseForm is raised, while FillGaps sends the manual tree's selection out through
 * SendForGapFilling.
 */
using GapFillUI.Model;
using Valmebex.MVVM;
using DalleRex.CommonData;
using DalleRex.GapFill;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace DalleRex.GapFillUI.ViewModel
{
    public class GapFillMainWindowViewModel : GapFillBaseViewModel
    {
        #region members

        private SettingsViewModel m_MainSettingsViewModel;

        private ReportViewModel m_GapReportViewModel;

        private AutoGapTreeViewModel m_AutoGapFillTree;

        private GapFillTreeViewModel m_GapFillTree;

        private GapFillCore m_GapFillMainCore;

        /// <summary>
        /// True while the manual gap-fill tree is shown instead of the automatic one.
        /// </summary>
        private bool m_GapFillVisible;

        private AutoGapPlugIn m_Plugin;

        private bool m_IsReady;
        private bool m_GapTreeHasItems;

        #endregion

        /// <summary>
        /// Raised by CloseWindow with whether the settings were saved.
        /// </summary>
        public event BooleanEventHandler CloseForm;

        /// <summary>
        /// Raised by SendToGapFill with the settings of the manual tree's selected nodes.
        /// </summary>
        public event AutoGapSettingsListEventHandler SendForGapFilling;

        #region Properties

        public SettingsViewModel MainSettings
        {
            get
            {
                return m_MainSettingsViewModel;
            }
            set
            {
                m_MainSettingsViewModel = value;
            }
        }

        public ReportViewModel GapReportViewModel
        {
            get
            {
                return m_GapReportViewModel;
            }
            set
            {
                m_GapReportViewModel = value;
            }
        }

        public AutoGapTreeViewModel AutoGapFillTree
        {
            get
            {
                return m_AutoGapFillTree;
            }
            set
            {
                m_AutoGapFillTree = value;
            }
        }

        public GapFillTreeViewModel GapFillTree
        {
            get
            {
                return m_GapFillTree;
            }
            set
            {
                m_GapFillTree = value;
            }
        }

        /// <summary>
        /// PopulateTree assigns both tree fields directly, so setting IsReady also raises both tree
        /// properties to make the view read them.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return m_IsReady;
            }
            set
            {
                m_IsReady = value;
                OnPropertyChanged("IsReady");
                OnPropertyChanged("AutoGapFillTree");
                OnPropertyChanged("GapFillTree");

            }
        }

        public bool GapFillVisible
        {
            get
            {
                return m_GapFillVisible;
            }
            set
            {
                m_GapFillVisible = value;
                // Tells the settings panel whether the manual template is in use.
                m_MainSettingsViewModel.ManualTemplate = value;
                if (m_AutoGapFillTree != null)
                {
                    if (value == true)
                    {
                        if (m_GapFillTree != null)
                        {
                            // The manual tree is emptied and refilled on each switch, with a
                            // RootViewModel copy of the automatic tree's first root. The copy
                            // keeps only children whose check state is not false, and the copied
                            // nodes start unchecked.
                            m_GapFillTree.DatabaseRoot.Clear();
                            if (m_AutoGapFillTree.DatabaseRoot.Count > 0)
                            {
                                m_GapFillTree.DatabaseRoot.Add(
                                    new RootViewModel(m_AutoGapFillTree.DatabaseRoot[0], m_AutoGapFillTree.DatabaseRoot[0].ParentItemViewModel));
                                // Selecting the new root fires the selection delegate, so the side
                                // panels follow it.
                                m_GapFillTree.DatabaseRoot[0].IsSelected = true;
                            }
                            GapFillTreeHasItems = m_GapFillTree.RootHasItems;
                        }
                    }
                    else
                    {
                        if (m_AutoGapFillTree.DatabaseRoot.Count > 0)
                        {
                            // Switching back reselects the automatic tree's first root, which also
                            // reloads the side panels.
                            m_AutoGapFillTree.DatabaseRoot[0].IsSelected = true;
                        }
                        GapFillTreeHasItems = m_AutoGapFillTree.RootHasItems;
                    }
                }
            }
        }

        public bool GapFillTreeHasItems
        {
            get
            {
                return m_GapTreeHasItems;
            }
            set
            {
                m_GapTreeHasItems = value;
                this.OnPropertyChanged("GapFillTreeHasItems");
            }
        }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// PopulateTree and the first GapFillVisible assignment run on a pool thread, so the trees
        /// are not yet built when the constructor returns; IsReady turns true once they exist.
        /// </summary>
        public GapFillMainWindowViewModel(GapFillCore objGapFill, PWObject selectedPWObject, AutoGapPlugIn plugin)
        {
            m_Plugin = plugin;
            m_MainSettingsViewModel = new SettingsViewModel();
            m_GapReportViewModel = new ReportViewModel();
            m_GapFillMainCore = objGapFill;
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((args) =>
                {
                    PopulateTree(objGapFill, selectedPWObject);
                    GapFillVisible = false;
                }), null);

        }


        #endregion

        #region Commands

        /// <summary>
        /// Each read builds a new command with its own disableUntilFinished flag, which both
        /// lambdas capture. While SendToGapFill runs on the pool thread the flag is false, so that
        /// command reports it cannot execute; it also needs the plugin's data manager connection.
        /// </summary>
        public ICommand FillGaps
        {
            get
            {
                bool disableUntilFinished = true;
                return new RelayCommand(
                    param =>
                    {
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((e) =>     
                                {
                                    disableUntilFinished = false;
                                     SendToGapFill();
                                     disableUntilFinished = true;
                                }), null);
                    },
                    canEx => disableUntilFinished && m_Plugin.isDataManagerConnected());
            }
        }

        public ICommand SaveChanges
        {
            get
            {
                return new RelayCommand(
                    param => CloseWindow(true));
            }
        }

        public ICommand DiscardChanges
        {
            get
            {
                return new RelayCommand(
                    param => CloseWindow(false));
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Builds the automatic tree with UpdateSupportViewModel as the selection handler, checks
        /// the preselected object if there is one, and takes the first root's settings as the panel
        /// defaults. The manual tree is built over the same root collection, and IsReady is set
        /// last so its notifications come after both trees exist.
        /// </summary>
        private void PopulateTree(GapFillCore objGapFill, PWObject selectedPWObject)
        {
             m_AutoGapFillTree = new AutoGapTreeViewModel(objGapFill, UpdateSupportViewModel);
           
  
             if (selectedPWObject != null)
             {
                 m_AutoGapFillTree.CheckItem(selectedPWObject);
             }
              
            if (m_AutoGapFillTree.DatabaseRoot.Count>0)
            {
                m_MainSettingsViewModel.DefaultSettings = m_AutoGapFillTree.DatabaseRoot[0].GapSettings;
            }
            
            m_GapFillTree = new GapFillTreeViewModel(objGapFill,m_AutoGapFillTree.DatabaseRoot);
            IsReady = true;
        }

        /// <summary>
        /// Runs on each node selection: points the settings panel at the node and replaces the
        /// report with one for that node.
        /// </summary>
        private void UpdateSupportViewModel(DatabaseItemViewModel a_selectedItem)
        {
            this.MainSettings.AssignSettings(ref a_selectedItem);
            this.GapReportViewModel.AssignReport(a_selectedItem, m_GapFillMainCore);
            
        }

        /// <summary>
        /// With bSaveSettings false, only CloseForm is raised and the core's list is left as it
        /// was.
        /// </summary>
        private void CloseWindow(bool bSaveSettings)
        {
            if(bSaveSettings)
            {
                MessageBoxResult bResult = MessageBoxResult.Yes;
                // The restart question is asked only when there were saved settings and some node
                // is selected; otherwise the answer counts as Yes.
                if (m_GapFillMainCore.SettingsList.Count > 0 && m_AutoGapFillTree.SelectedItems.Count>0)
                {
                    bResult = MessageBox.Show(Resources.srDoYouWantRestart, Resources.srAutoGapFill, MessageBoxButton.YesNo);
                }
                // The core's list is rebuilt from scratch, so nodes no longer selected drop out of
                // it.
                m_GapFillMainCore.SettingsList.Clear();
                foreach(DatabaseItemViewModel selectednode in m_AutoGapFillTree.SelectedItems)
                {
                    if (bResult == MessageBoxResult.Yes)
                    {
                        // Reached after a Yes, or when no question was asked.
                        selectednode.GapSettings.SetLastAutoGapDate(false);
                    }
                    // Stores the node's check state as it is, including null for a mixed branch.
                    selectednode.GapSettings.Selected = selectednode.IsChecked;
                    m_GapFillMainCore.SettingsList.Add(selectednode.GapSettings);
                }
             }
            if(CloseForm != null)              
            {
                CloseForm(this, new BooleanEventArgs(bSaveSettings));
            }
        }
         
        /// <summary>
        /// Collects the manual tree's selected nodes; SendForGapFilling is raised on the pool
        /// thread that FillGaps started.
        /// </summary>
        private void SendToGapFill()
        {

            List< AutoGapSettings> GapFillSettings = new List<AutoGapSettings>();
            foreach(DatabaseItemViewModel selectedItem in this.GapFillTree.SelectedItems)
            {
                // The Selected flag takes the node's check box, as when the settings are saved.
                selectedItem.GapSettings.Selected = selectedItem.IsChecked;
                GapFillSettings.Add(selectedItem.GapSettings);
            }
            SendForGapFilling(this, new AutoGapSettingsListEventArgs(GapFillSettings));
            
            

        }

        #endregion


    }
}
