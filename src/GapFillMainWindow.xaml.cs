using Valmebex.Utilities;
using DalleRex.GapFill;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using DalleRex.CommonData;

namespace DalleRex.GapFillUI
{
    /// <summary>
    /// GapFillMainWindow.xaml
    /// This is main containing the UI for the Gap Fill plugIn. it has to tabs, one for the Automatic operation
    /// and other for manual handling.
    /// </summary>
    public partial class GapFillMainWindow : UserControl
    {
		public GapFillMainWindow()
        {
			InitializeComponent();
		}
  	}
}
