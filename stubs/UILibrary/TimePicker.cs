// Stand-in for Valmebex.UILibrary.Wpf.TimePicker: a plain control that holds a time for bindings;
// it draws nothing of its own.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valmebex.UILibrary.Wpf
{
    public class TimePicker : Control
    {
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            "SelectedTime", typeof(DateTime), typeof(TimePicker),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public DateTime SelectedTime
        {
            get { return (DateTime)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }
    }
}
