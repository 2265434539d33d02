namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converter for <see cref="Thickness"/>.
    /// </summary>
    public class StringToThicknessConverter : IValueConverter
    {
        /// <summary>
        /// Each member's number is the count of parts the input splits into, and the switch
        /// compares the split length against it.
        /// </summary>
        private enum ThicknessTemplate
        {
            EqualValues = 1,

            ValueMirroring = 2,

            Different = 4,
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null binding value gives a zero thickness on all sides.
            if (value == null)
            {
                return new Thickness();
            }

            var values = (string)value;

            // should contain , or space
            var valueSeparatedByCommaOrSpace = values.Contains(',') ? values.Split(',') : values.Split(' ');

            // Every part is parsed with the current culture before the count is checked, so a
            // non-numeric part throws here. One value sets all four sides. Two values mirror: "4
            // 8" gives left and right 4, top and bottom 8. Four values go left, top, right,
            // bottom.
            var thicknessValues = valueSeparatedByCommaOrSpace.Select(item => System.Convert.ToDouble(item)).ToArray();

            // Three parts, or more than four, reach the exception below.
            switch (valueSeparatedByCommaOrSpace.Length)
            {
                case (int)ThicknessTemplate.EqualValues:
                    return new Thickness(thicknessValues[0]);
                case (int)ThicknessTemplate.ValueMirroring:
                    return new Thickness(thicknessValues[0], thicknessValues[1], thicknessValues[0], thicknessValues[1]);
                case (int)ThicknessTemplate.Different:
                    return new Thickness(thicknessValues[0], thicknessValues[1], thicknessValues[2], thicknessValues[3]);
            }

            throw new Exception("Not supported thinkness value: " + values);
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
