/*
 * Holds an observable list of database tree roots and gathers the user's selection from them. Each
 * root is built from the gap-fill core's local database; while it is built, nodes report
 * themselves through AssignExistingSettings, and those reported nodes then refresh their gap
 * settings and take their check state from the saved selection. GetSelectedItems walks each root
 * twice: once for checked nodes and once for nodes with their own settings.
 */
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.GapFill;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalleRex.GapFillUI.ViewModel
{
    public class BaseTreeViewModel : GapFillBaseViewModel
    {
        private DataBase m_SelectedDatabase;
        private ObservableCollection<DatabaseItemViewModel> m_DatabaseRoot;
        /// <summary>
        /// Holds only the nodes reported while the latest root was built.
        /// </summary>
        List<DatabaseItemViewModel> m_ItemsToUpdate;

        public BaseTreeViewModel()
        {
            // Both collections start empty, so a tree made with this constructor has no roots
            // until PopulateTree is called.
            m_ItemsToUpdate = new List<DatabaseItemViewModel>();
            DatabaseRoot = new ObservableCollection<DatabaseItemViewModel>();
        }

        public BaseTreeViewModel(GapFillCore a_GapFillCore, Action<DatabaseItemViewModel> UpdateSupportVM)
            : this()
        {
            PopulateTree(a_GapFillCore, UpdateSupportVM);
        }

        /// <summary>
        /// Each call adds one more root. Building the root fills m_ItemsToUpdate through the
        /// callback, so saved settings can only be applied after the Add, and only to that root's
        /// nodes.
        /// </summary>
        public void PopulateTree(GapFillCore a_GapFillCore, Action<DatabaseItemViewModel> UpdateSupportVM)
        {
            SelectedDatabase = a_GapFillCore.LocalDatabase;
            m_ItemsToUpdate.Clear();
            DatabaseRoot.Add(new RootViewModel(SelectedDatabase.RootPWObject, UpdateSupportVM, AssignExistingSettings, a_GapFillCore));            
            if (m_ItemsToUpdate.Count > 0)
            {
                AssignSettings(a_GapFillCore.SettingsList);
            }
        }

        public DataBase SelectedDatabase
        {
            get { return m_SelectedDatabase; }
            set { m_SelectedDatabase = value; }
        }

		public ObservableCollection<DatabaseItemViewModel> DatabaseRoot
		{
			get
			{
				return m_DatabaseRoot;
			}
			set
			{
				m_DatabaseRoot = value;
				OnPropertyChanged("DatabaseRoot");
			}
		}

		/// <summary>
		/// Rebuilt on every read, so a caller gets a fresh collection each time.
		/// </summary>
		public ObservableCollection<DatabaseItemViewModel> SelectedItems
		{
			get
			{
				return GetSelectedItems();
			}
		}

		/// <summary>
		/// True as soon as any root exists, even one with no children.
		/// </summary>
		public virtual bool RootHasItems
		{
			get
			{
				return DatabaseRoot.Count > 0;
			}
		}

		// Get the site objects that were saved as custom sites and matches with newly retrieved database items
		// and assign them to instance list
		void AssignExistingSettings(DatabaseItemViewModel a_SettingsSaved)
		{
			m_ItemsToUpdate.Add(a_SettingsSaved);
		}

		void AssignSettings(List<AutoGapSettings> aSettingsList)
		{
			foreach (DatabaseItemViewModel availableSettings in m_ItemsToUpdate)
			{
				// Settings are refreshed before Selected is read, so the check state follows the
				// refreshed values.
				availableSettings.UpdateGapSettings();
				availableSettings.IsChecked = availableSettings.GapSettings.Selected;
			}
		}

		/// <summary>
		/// A fully checked node is taken without its subtree; an unchecked node is skipped with its
		/// subtree; a partly checked (null) root is searched. Example: root null with children A
		/// true and B false gives A only.
		/// </summary>
		public virtual void GetSelectedChildren(DatabaseItemViewModel dbItem, ref ObservableCollection<DatabaseItemViewModel> SelectedSites)
		{
			if (dbItem.IsChecked == true)
			{
				SelectedSites.Add(dbItem);
				return;
			}

			if (dbItem.IsChecked != false && dbItem is RootViewModel)
			{
				foreach (DatabaseItemViewModel databaseItemViewModel in
					(dbItem as RootViewModel).Children)
				{
					GetSelectedChildren(databaseItemViewModel, ref SelectedSites);
				}
			}
		}

		void GetChangedSettingsChildren(DatabaseItemViewModel dbItem, ref ObservableCollection<DatabaseItemViewModel> SelectedSites)
		{
			// Every node that is checked or partly checked is visited, and each one whose settings
			// are not ParentSettings is added. The Contains test keeps a checked node with custom
			// settings, already added by GetSelectedChildren, from appearing twice.
			if (dbItem.IsChecked != false)
			{
				// If the site has custom settings and is already selected, do not rewrite it.
				if (!dbItem.GapSettings.ParentSettings && !SelectedSites.Contains(dbItem))
				{
					SelectedSites.Add(dbItem);
				}

				if (dbItem is RootViewModel)
				{
					foreach (DatabaseItemViewModel databaseItemViewModel in
						(dbItem as RootViewModel).Children)
					{
						GetChangedSettingsChildren(databaseItemViewModel, ref SelectedSites);
					}
				}
			}
		}

		public virtual ObservableCollection<DatabaseItemViewModel> GetSelectedItems()
		{
			ObservableCollection<DatabaseItemViewModel> SelectedSites = new ObservableCollection<DatabaseItemViewModel>();

			foreach (DatabaseItemViewModel databaseItemViewModel in DatabaseRoot)
			{
				GetSelectedChildren(databaseItemViewModel, ref SelectedSites);
				GetChangedSettingsChildren(databaseItemViewModel, ref SelectedSites);
			}

			return SelectedSites;			
		}		
	}
}
