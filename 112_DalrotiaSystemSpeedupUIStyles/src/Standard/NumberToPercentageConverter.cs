namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Used to convert a number to a percentage value
    /// </summary>
    public class NumberToPercentageConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="o">The value produced by the binding source.</param>
        /// <param name="type">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // For null, the result is the int 0 rather than a string like the other path returns.
            if (o == null)
            {
                return 0;
            }

            // "P2" multiplies by 100 and keeps two decimals, so the input is a fraction: 0.1234
            // shows as 12.34 percent. Formatting uses the thread's current culture, not the
            // culture argument.
            return System.Convert.ToDouble(o).ToString("P2");
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="o">The value that is produced by the binding target.</param>
        /// <param name="type">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
