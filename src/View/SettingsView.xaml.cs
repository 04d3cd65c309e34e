/*
 * Code-behind for the settings user control; its constructor only loads the XAML-defined content.
 */
using Valmebex.UILibrary.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace DalleRex.GapFillUI.View
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
            
        }
    }
}
