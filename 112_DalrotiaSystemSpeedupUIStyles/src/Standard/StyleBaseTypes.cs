// The two base types 112 uses and no file declares.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    /// <summary>Converts a bool to TrueValue or FalseValue (and back).</summary>
    public class BoolToValueConverter<T> : IValueConverter
    {
        public T FalseValue { get; set; }
        public T TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(TrueValue);
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.Styles.Windows
{
    /// <summary>A window message CustomWindow passes on to its listeners.</summary>
    public class WindowMessageEventArgs : EventArgs
    {
        public WindowMessageEventArgs(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Hwnd = hwnd;
            Msg = msg;
            WParam = wParam;
            LParam = lParam;
        }

        public IntPtr Hwnd { get; }
        public int Msg { get; }
        public IntPtr WParam { get; }
        public IntPtr LParam { get; }
    }
}

namespace Dalrotia.SystemSpeedup.UI.StandardStyles.Controls
{
    /// <summary>The settings pages' small check box (its look comes from the style resources).</summary>
    public class CompactCheckBox : System.Windows.Controls.CheckBox { }

    /// <summary>A button drawn as a link.</summary>
    public class ButtonLink : System.Windows.Controls.Button { }
}
