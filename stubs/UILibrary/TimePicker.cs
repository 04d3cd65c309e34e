// Stand-in for Valmebex.UILibrary.Wpf.TimePicker: a plain control that holds a time for bindings;
// it draws nothing of its own.
using System.Windows.Controls;

namespace Valmebex.UILibrary.Wpf
{
    public class TimePicker : Control
    {
    }
}
