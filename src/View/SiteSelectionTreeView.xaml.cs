/*
 * Code-behind for the site selection tree control; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace DalleRex.GapFillUI.View
{
    /// <summary>
    /// Interaction logic for SiteSelectionTreeView.xaml
    /// </summary>
    public partial class SiteSelectionTreeView : UserControl
    {
        public SiteSelectionTreeView()
        {
            InitializeComponent();
        }        
    }
}
