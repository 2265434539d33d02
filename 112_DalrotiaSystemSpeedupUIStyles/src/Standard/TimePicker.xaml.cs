namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for TimePicker.xaml
    /// </summary>
    public partial class TimePicker : UserControl
    {
        /// <summary>TimePicker control</summary>
        public static readonly DependencyProperty IndexProperty = DependencyProperty.Register("Index", typeof(int), typeof(TimePicker), new UIPropertyMetadata(0, OnValueChanged));

        /// <summary>TimePicker is an hour picker that uses hours and minutes as UI to
        /// select time value
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(TimeSpan), typeof(TimePicker), new UIPropertyMetadata(DateTime.Now.TimeOfDay, OnValueChanged));

        /// <summary>TimePicker is an hour picker that uses hours and minutes as UI to
        /// select time value
        /// </summary>
        /// <remarks>Allows 0-23 or 1-12 as input</remarks>
        public static readonly DependencyProperty HoursProperty = DependencyProperty.Register("Hours", typeof(string), typeof(TimePicker), new UIPropertyMetadata("12", OnHourChanged));

        /// <summary>TimePicker is an hour picker that uses hours and minutes as UI to
        /// select time value
        /// </summary>
        /// <remarks>Allows 0-59 as input</remarks>
        public static readonly DependencyProperty MinutesProperty = DependencyProperty.Register("Minutes", typeof(string), typeof(TimePicker), new UIPropertyMetadata("00", OnMinuteChanged));

        /// <summary>Private member of TimePicker control</summary>
        private bool is24HourFormat;

        /// <summary>Private member of TimePicker control</summary>
        private bool isPM;

        /// <summary>Initializes a new instance of the TimePicker class.</summary>
        public TimePicker()
        {
            this.InitializeComponent();

            // A pattern containing "H" marks the culture as 24-hour, and the AM/PM box is hidden.
            // Each control sets its own flag from the current culture.
            if (CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H"))
            {
                is24HourFormat = true;
                this.combo.Visibility = Visibility.Hidden;
            }
            else
            {
                // A culture whose pattern has no "H", such as "h:mm tt", keeps the AM/PM box
                // visible and switches hour validation to the 1-12 range.
                is24HourFormat = false;
            }
        }

        /// <summary>Gets or sets the combo index value</summary>
        public int SelectedComboIndex
        {
            get
            {
                return (int)this.GetValue(IndexProperty);
            }

            set
            {
                // The AM/PM flag is only updated when this setter runs. A binding that writes
                // IndexProperty directly skips the setter, so isPM is left unchanged.
                this.SetValue(IndexProperty, value);

                // --- flag for am/pm
                if (value == 1)
                {
                    // isPM belongs to this TimePicker. Index 1 is the "PM" item
                    // in the XAML combo box.
                    isPM = true;
                }
                else
                {
                    isPM = false;
                }
            }
        }

        /// <summary>Gets or sets time value, part of TimePicker</summary>
        public TimeSpan Value
        {
            get
            {
                return (TimeSpan)this.GetValue(ValueProperty);
            }

            set
            {
                this.SetValue(ValueProperty, value);
            }
        }

        /// <summary>On value changed event</summary>
        /// <param name="obj">Changed value as object</param>
        /// <param name="e">Event arguments</param>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Both Index and Value changes come through here, so e.NewValue may be an int rather
            // than a TimeSpan.
            var timePicker = obj as TimePicker;
            if (!(e.NewValue is TimeSpan))
            {
                return;
            }
            // Writing Hours and Minutes triggers their own change handlers, which write Value
            // back. A settled value stops the loop, because setting an equal value raises no
            // change.
            timePicker.Hours = ((TimeSpan)e.NewValue).Hours.ToString();
            timePicker.Minutes = ((TimeSpan)e.NewValue).Minutes.ToString("00");
        }

        /// <summary>Gets or sets TimeEdit hour value</summary>
        public string Hours
        {
            get { return (string)this.GetValue(HoursProperty); }
            set { this.SetValue(HoursProperty, value); }
        }

        /// <summary>On hour value changed event</summary>
        /// <param name="obj">Changed value as object</param>
        /// <param name="e">Event arguments</param>
        private static void OnHourChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var clockPicker = obj as TimePicker;
            int val;
            int.TryParse((string)e.NewValue, out val);

            // A failed parse leaves val at 0. That counts as valid midnight in 24-hour mode, but
            // in 12-hour mode it is rejected and the old text is restored.
            if ((clockPicker.is24HourFormat && val < 24 && val >= 0) || (!clockPicker.is24HourFormat && val < 13 && val > 0))
            {
                int min;
                int.TryParse(clockPicker.Minutes, out min);
                // In 12-hour mode, "12" maps to hour 0 before the PM offset, so 12 AM is
                // midnight and 12 PM is noon.
                int hour = (clockPicker.is24HourFormat ? val : val % 12) + (clockPicker.isPM ? 12 : 0);
                clockPicker.Value = new TimeSpan(hour, min, 0);
                // This rewrites the text without leading zeros, so "07" shows as "7".
                clockPicker.Hours = val.ToString();
            }
            else
            {
                // Invalid input is reverted by writing the previous text back. That write
                // re-enters this handler with the old value.
                clockPicker.Hours = (string)e.OldValue;
            }
        }

        /// <summary>Gets or sets TimeEdit minute value</summary>
        public string Minutes
        {
            get { return (string)this.GetValue(MinutesProperty); }
            set { this.SetValue(MinutesProperty, value); }
        }

        /// <summary>On minute value changed event</summary>
        /// <param name="obj">Changed value as object</param>
        /// <param name="e">Event arguments</param>
        private static void OnMinuteChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var clockPicker = obj as TimePicker;
            int val;
            int.TryParse((string)e.NewValue, out val);
            // An unparsable value becomes 0, so bad minute text is accepted as "00" rather than
            // reverted.
            if (val >= 0 && val < 60)
            {
                int hour;
                int.TryParse(clockPicker.Hours, out hour);

                if (!clockPicker.is24HourFormat)
                {
                    hour %= 12;
                }

                if (clockPicker.isPM)
                {
                    // In 12-hour mode "12" was mapped to 0 above, the same as in the hour
                    // handler.
                    hour += 12;
                }

                clockPicker.Value = new TimeSpan(hour, val, 0);
                // The minute text is always padded to two digits, for example 5 becomes "05".
                clockPicker.Minutes = val.ToString("00");
            }
            else
            {
                clockPicker.Minutes = (string)e.OldValue;
            }
        }
    }
}
