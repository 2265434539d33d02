namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Inverse enum to visibility converter class
    /// </summary>
    public class InverseEnumToVis : IValueConverter
    {
        /// <summary>Converts value</summary>
        /// <param name="value">Object to convert</param>
        /// <param name="targetType">Convertion target type</param>
        /// <param name="trueValue">Parameter</param>
        /// <param name="culture">Language related information</param>
        /// <returns>Visibility</returns>
        public object Convert(object value, Type targetType, object trueValue, CultureInfo culture)
        {
            // This shows the element for any enum value other than the parameter. A string
            // parameter never matches, so every enum value shows.
            if (value != null && value.GetType().IsEnum && !object.Equals(value, trueValue))
            {
                return Visibility.Visible;
            }
            else
            {
                // Null and non-enum values collapse here as well, so this is not the exact
                // opposite of EnumToVis.
                return Visibility.Collapsed;
            }
        }

        /// <summary>Converts value back</summary>
        /// <param name="value">Value to be converted</param>
        /// <param name="targetType">Convertion target type</param>
        /// <param name="trueValue">Parameter</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object</returns>
        /// <exception cref="System.NotSupportedException">Not supported</exception>
        public object ConvertBack(object value, Type targetType, object trueValue, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
