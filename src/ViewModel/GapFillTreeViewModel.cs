/*
 * Tree view model for a chosen subset: it wraps the first selected item, together with its parent,
 * in a single root and collects only checked leaves beneath it.
 */
using DalleRex.GapFill;
using System.Collections.ObjectModel;
namespace DalleRex.GapFillUI.ViewModel
{
    public class GapFillTreeViewModel : BaseTreeViewModel
    {
        /// <summary>
        /// The base parameterless constructor runs first, and this assignment replaces the
        /// collection it created. Only item 0 is used; with no selected items the tree stays empty.
        /// </summary>
        public GapFillTreeViewModel(GapFillCore a_GapFillCore, ObservableCollection<DatabaseItemViewModel> a_selectedItems)
        {
            SelectedDatabase = a_GapFillCore.LocalDatabase;
            DatabaseRoot = new ObservableCollection<DatabaseItemViewModel>();
            if (a_selectedItems.Count > 0)
            {
                DatabaseRoot.Add(new RootViewModel(a_selectedItems[0], a_selectedItems[0].ParentItemViewModel));
            }
        }




		public override bool RootHasItems
		{
			get
			{
				// GetSelectedItems reads DatabaseRoot[0] and its children, so it needs at least
				// one root.
				return DatabaseRoot.Count > 0 && (DatabaseRoot[0] as RootViewModel).Children.Count > 0;
			}
		}

		public override ObservableCollection<DatabaseItemViewModel> GetSelectedItems()
		{
			ObservableCollection<DatabaseItemViewModel> SelectedSites = new ObservableCollection<DatabaseItemViewModel>();
			foreach (DatabaseItemViewModel databaseItemViewModel in (DatabaseRoot[0] as RootViewModel).Children)
			{
				GetSelectedChildren(databaseItemViewModel, ref SelectedSites);
			}

			return SelectedSites;
		}

		public override void GetSelectedChildren(DatabaseItemViewModel dbItem, ref ObservableCollection<DatabaseItemViewModel> SelectedSites)
		{
			// Only leaves are collected; a checked root is searched instead, so its checked leaves
			// are added one by one.
			if (dbItem.IsChecked == true && dbItem is LeafViewModel)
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
	}
}
