namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Convert progress percentage to color brush class
    /// </summary>
    public class ProgressToColorConverter : IValueConverter
    {
        /// <summary>Converts value</summary>
        /// <param name="value">Object to be converted</param>
        /// <param name="targetType">Target type</param>
        /// <param name="parameter">Converter parameter value</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null progress value bypasses the target type check and shows the no-score
                // brush.
                return (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("NoScoreBrush");
            }

            if (targetType != typeof(System.Windows.Media.Brush))
            {
                throw new InvalidOperationException("The target must be a brush object");
            }

            // The value is unboxed directly as a double, so an int or float throws
            // InvalidCastException.
            double progress = (double)value;
            
            // The colours are: negative is red, 0 up to just under 100 is light, and 100 or more
            // is the good colour. NaN fails every comparison and gets the good colour.
            if (progress < 100)
            {
                if (progress < 0)
                {
                    return (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("RedChartColor");
                }
                else
                {
                    return (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("PieColorLight");
                }
            }
            else
            {
                return (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("GoodScoreBrush");
            }
        }

        /// <summary>Converts value back</summary>
        /// <param name="value">Value to be converted</param>
        /// <param name="targetType">Convertion target type</param>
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
