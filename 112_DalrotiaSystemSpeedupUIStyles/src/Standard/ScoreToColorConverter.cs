namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Convert score to color brush class
    /// </summary>
    public class ScoreToColorConverter : IValueConverter
    {
        /// <summary>Converts value</summary>
        /// <param name="value">Object to be converted</param>
        /// <param name="targetType">Target type</param>
        /// <param name="parameter">Converter parameter value</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Casting to string throws InvalidCastException for a non-string score such as an int.
            // A null or "?" value bypasses the target type check.
            if (value == null || (string)value == "?")
            {
                return (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("NoScoreBrush");
            }

            if (targetType != typeof(System.Windows.Media.Brush))
            {
                throw new InvalidOperationException("The target must be a brush object");
            }

            int score;
            // An unparsable string becomes 0 and gets the bad-score brush.
            int.TryParse((string)value, out score);

            // The bands are: 30 or below is bad, 31 to 80 is medium, above 80 is good. The bounds
            // are inclusive at 30 and 80.
            if (score <= 30)
            {
                return (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("BadScoreBrush");
            }
            else if (score <= 80)
            {
                return (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("MediumScoreBrush");
            }
            else
            {
                return (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("GoodScoreBrush");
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
