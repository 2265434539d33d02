namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>Enum to details visibility converter class</summary>
    public class EnumToVis : IValueConverter
    {
        /// <summary>Converts value</summary>
        /// <param name="value">Object to convert</param>
        /// <param name="targetType">Convertion target type</param>
        /// <param name="trueValue">Parameter</param>
        /// <param name="culture">Language related information</param>
        /// <returns>Visibility</returns>
        public object Convert(object value, Type targetType, object trueValue, CultureInfo culture)
        {
            // The parameter must be the enum value itself, for example via x:Static. A string
            // parameter never equals the enum, so the result is Collapsed.
            if (value != null && value.GetType().IsEnum && object.Equals(value, trueValue))
            {
                return Visibility.Visible;
            }
            else
            {
                // Null, non-enum values and mismatches all collapse the element.
                return Visibility.Collapsed;
            }
        }

        /// <summary>Convert value back</summary>
        /// <param name="value">Value to be converted</param>
        /// <param name="targetType">Convertion target type</param>
        /// <param name="trueValue">Convertion parameter</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object</returns>
        /// <exception cref="System.NotSupportedException">Not supported</exception>
        public object ConvertBack(object value, Type targetType, object trueValue, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
