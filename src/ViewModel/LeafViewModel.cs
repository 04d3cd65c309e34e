/*
 * Tree node for objects without children; the first constructor forwards its arguments to the base
 * with false as the fourth value, the second builds from an existing item and a parent.
 */
using DalleRex.CommonData;
using DalleRex.GapFill;
using System;
using System.Collections.Generic;

namespace DalleRex.GapFillUI.ViewModel
{
    public class LeafViewModel : DatabaseItemViewModel
    {
        public LeafViewModel(PWObject a_Leaf, Action<DatabaseItemViewModel> a_UpdateSelectedDelegate, DatabaseItemViewModel a_ParentItem, Action<DatabaseItemViewModel> a_AssignSettingsDelegate, List<AutoGapSettings> a_SettingsList)
            :base(a_Leaf, a_UpdateSelectedDelegate, a_ParentItem, false, a_AssignSettingsDelegate, a_SettingsList)
        {
        }

		public LeafViewModel(DatabaseItemViewModel dbItem, DatabaseItemViewModel a_ParentItemViewModel) : base(dbItem, a_ParentItemViewModel)
		{
		}
	}
}
