// The size converter of GameBooster's missing UI.Styles assembly, as the view models call it (bytes to "1.5 MB").
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dalrotia.GameBooster.UI.Styles
{
    public class FileSizeConverter : IValueConverter
    {
        /// <summary>
        /// Stops at TB, so larger sizes stay in TB.
        /// </summary>
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;
            // Any numeric or invariant-formatted input is read as a double; null already became an
            // empty string above.
            var size = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            var unit = 0;
            // e.g. 1536 is divided once to 1.5 with unit 1 and shows as "1.5 KB"; the number is
            // formatted with the binding's culture.
            while (size >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return string.Format(culture, "{0:n1} {1}", size, Units[unit]);
        }

        /// <summary>
        /// Throws NotSupportedException, so the binding must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
