namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Maps a SMART status number to a brush. The converter parameter picks which palette is used:
    /// 1 or none for the foreground colour, 2 for the background, 3 for the hover background.
    /// </summary>
    public class SmartToColorConverter : IValueConverter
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
            string[] ForeColors = { "#57d841", "#ff8809", "#D23837", "#848484" };
            string[] BackColors = { "#2f3b50", "#2f3b50", "#2f3b50", "#2f3b50" };
            string[] BackHoverColors = { "#262f3f", "#262f3f", "#262f3f", "#262f3f" };

            // The value is cast straight to int and used as the array index, so each array must
            // list its colours in the order of the status numbering.
            int iSmartStatus = (int)value;
            // With no parameter, the foreground palette (1) is used.
            uint parameterValue = (parameter == null) ? 1 : System.Convert.ToUInt32(parameter);
           
            string color = string.Empty;
            switch (parameterValue)
            {
                case 1:
                    color = ForeColors[iSmartStatus];
                    break;

                case 2:
                    color = BackColors[iSmartStatus];
                    break;
                
                case 3:
                    color = BackHoverColors[iSmartStatus];
                    break;
            }

            return new BrushConverter().ConvertFrom(color);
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
