namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows.Data;
    using Dalrotia.SystemSpeedup.UI.Resources.Text;

    /// <summary>Convert file size to user friendly format</summary>
    [ValueConversion(typeof(long), typeof(string))]
    public class FileSizeConverter : IValueConverter
    {
        /// <summary>Converts file size to user friendly format</summary>
        /// <param name="value">File size value</param>
        /// <param name="targetType">Target convertion type</param>
        /// <param name="parameter">Converter parameter</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Units step by 1024, from bytes up to YB. The order here must match the loop index.
            var sizes = new[] { Localization.SizeUnitByte, Localization.SizeUnitKB, Localization.SizeUnitMB, Localization.SizeUnitGB, Localization.SizeUnitTB, Localization.SizeUnitPB, Localization.SizeUnitEB, Localization.SizeUnitZB, Localization.SizeUnitYB };
            double newSize = 0;
            var orderIndex = 0;

            if (value == null)
            {
                return string.Empty;
            }

            // Only double and long are read. An int or any other type stays 0 and is shown as
            // "0.0" plus the byte unit.
            if (value is double)
            {
                newSize = (double)value;
            }
            else if (value is long)
            {
                newSize = (long)value;
            }

            if (newSize < 0)
            {
                return Localization.ValueNotAvailable;
            }

            // The "NoZero" parameter turns exactly zero bytes into a dash instead of "0.0".
            if (newSize == 0 && parameter != null && parameter is string && "NoZero".Equals((string)parameter))
            {
                return "-";
            }

            // The loop stops at the last unit, so huge values stay in YB and are not indexed past
            // the end of the array. For example, 1536 becomes "1.5 KB".
            while (newSize >= 1024 && orderIndex < (sizes.Length - 1))
            {
                newSize /= 1024.0;
                orderIndex++;
            }

            // This uses the current thread culture, not the culture parameter, for the "n1"
            // separators.
            return string.Format("{0:n1} {1}", newSize, sizes[orderIndex]);
        }

        /// <summary>Converts back header</summary>
        /// <param name="value">Value that is converted back</param>
        /// <param name="targetType">Convertion target type</param>
        /// <param name="parameter">Converter parameter</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object</returns>
        /// <exception cref="System.NotSupportedException">Not supported</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
