namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Dalrotia.SystemSpeedup.UI.Resources.Text;

    /// <summary>
    /// Maps a SmartStatus to localized text. Only Good, Average and Bad have their own text;
    /// everything else shows as Unknown.
    /// </summary>
    public class SmartToStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unknown is set first so that every path that matches nothing, or throws, still
            // returns it.
            var status = Localization.SmartStatusUnknown;
            try
            {
                // Unboxing null or a value of another type throws here. The empty catch swallows
                // that, and the Unknown text is kept instead of the binding failing.
                var smartStatus = (SmartStatus)value;
                if (smartStatus == SmartStatus.Good)
                {
                    status = Localization.SmartStatusGood;
                }
                else if (smartStatus == SmartStatus.Average)
                {
                    status = Localization.SmartStatusAverage;
                }
                else if (smartStatus == SmartStatus.Bad)
                {
                    status = Localization.SmartStatusBad;
                }
            }
            catch
            {
            }

            return status;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
