// Stand-in for Valmebex.UILibrary.Wpf.TimePicker: a plain time picker, a TextBox that shows
// SelectedTime's time of day as hours and minutes, and sets SelectedTime to a typed time of day on
// SelectedTime's own date; while the text isn't a time, SelectedTime stays as it is.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Valmebex.UILibrary.Wpf
{
    public class TimePicker : TextBox
    {
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            "SelectedTime", typeof(DateTime), typeof(TimePicker),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTimeChanged));

        public TimePicker()
        {
            ShowSelectedTime();
        }

        public DateTime SelectedTime
        {
            get { return (DateTime)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        private static void OnSelectedTimeChanged(DependencyObject a_Picker, DependencyPropertyChangedEventArgs e)
        {
            TimePicker picker = (TimePicker)a_Picker;
            DateTime typed;
            // Text that already reads as the new time stays as the user typed it.
            if (!picker.TryGetTypedTime(out typed) || !picker.Shows(typed))
                picker.ShowSelectedTime();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            DateTime typed;
            if (TryGetTypedTime(out typed) && !Shows(typed))
                SelectedTime = SelectedTime.Date + typed.TimeOfDay;
        }

        private void ShowSelectedTime()
        {
            Text = SelectedTime.ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whether a_Typed is SelectedTime's time of day in hours and minutes, as the text shows it.
        /// </summary>
        private bool Shows(DateTime a_Typed)
        {
            return a_Typed.TimeOfDay == new TimeSpan(SelectedTime.Hour, SelectedTime.Minute, 0);
        }

        private bool TryGetTypedTime(out DateTime a_Time)
        {
            return DateTime.TryParseExact(Text, "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out a_Time);
        }
    }
}
