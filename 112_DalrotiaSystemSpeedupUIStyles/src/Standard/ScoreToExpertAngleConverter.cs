namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Convert score to expert angle location class
    /// </summary>
    public class ScoreToExpertAngleConverter : IValueConverter
    {
        /// <summary>Converts value</summary>
        /// <param name="value">Object to be converted</param>
        /// <param name="targetType">Target type</param>
        /// <param name="parameter_IsExpertSection">Converter parameter value</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object</returns>
        public object Convert(object value, Type targetType, object parameter_IsExpertSection, CultureInfo culture)
        {
            // A null score yields the int 0, not a double. This happens before the parameter and
            // target type checks, so those are skipped for null.
            if (value == null)
            {
                return 0;
            }

            if (parameter_IsExpertSection == null)
            {
                throw new InvalidOperationException("The parameter must be a bool");
            }

            bool isExpertSection;
            // The parameter may be a real bool or a string such as "True" written in XAML.
            // Anything else throws an exception.
            if (parameter_IsExpertSection.GetType() == typeof(bool))
            {
                isExpertSection = (bool)parameter_IsExpertSection;
            }
            else if (parameter_IsExpertSection.GetType() != typeof(string) || !bool.TryParse((string)parameter_IsExpertSection, out isExpertSection))
            {
                throw new InvalidOperationException("The parameter must be a bool");
            }

            if (!(targetType == typeof(double) | targetType == typeof(double?)))
            {
                throw new InvalidOperationException("The target must be a double object");
            }

            int scoreValue;
            // A non-numeric score parses as 0 and is treated as a zero score.
            int.TryParse(value.ToString(), out scoreValue);

            if (isExpertSection)
            {
                // Expert section: scores above 100 add 22.5 degrees each, starting at 297.5. For
                // example, 101 gives 320, which is the cap, so only 100 and 101 differ.
                var fromZeroAngle_ExpertSection = Math.Max(0, scoreValue - 100) * 22.5;
                fromZeroAngle_ExpertSection += 297.5;
                return Math.Min(320, fromZeroAngle_ExpertSection);
            }
            else
            {
                // Normal section: 2.95 degrees per point, so 100 gives 295, the cap. Negative
                // scores produce negative angles.
                return Math.Min(295, scoreValue * 2.95);
            }
        }

        /// <summary>Converts value back</summary>
        /// <param name="value">Type to convert</param>
        /// <param name="targetType">Target value</param>
        /// <param name="parameter">Converter parameter</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object converted</returns>
        /// <exception cref="System.NotSupportedException">Not supported</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
