/*
 * Tree view model that can check every node bound to a given object, searching from the first
 * root.
 */
using DalleRex.GapFill;
using System;
using System.Linq;
using DalleRex.CommonData;

namespace DalleRex.GapFillUI.ViewModel
{
    public class AutoGapTreeViewModel : BaseTreeViewModel
    {
        public AutoGapTreeViewModel()
        {
        }

        public AutoGapTreeViewModel(GapFillCore a_GapFillCore, Action<DatabaseItemViewModel> UpdateSupportVM)            
            : base(a_GapFillCore, UpdateSupportVM)
        {
        }

        public void CheckItem(PWObject selectedPWObject)
        {
            Action<DatabaseItemViewModel> recurse = null;
            // The delegate is declared null first so the lambda can call itself. Matching is by
            // reference, every match is checked, and only RootViewModel nodes are descended.
            // DatabaseRoot must hold at least one root, since index 0 is read.
            recurse = n =>
            {

                if (n.AssignedPWObject == selectedPWObject)
                {
                    if (n.IsChecked != true)
                        n.IsChecked = true;
                }

                if (n is RootViewModel)
                {
                    (n as RootViewModel).Children.ToList().ForEach(recurse);
                }
            };

            recurse(DatabaseRoot[0]);
        }
    }
}
