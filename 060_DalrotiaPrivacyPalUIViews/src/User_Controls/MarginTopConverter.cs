/*
 * Counterpart of the bottom-margin converter: it adds to the top margin the part of the height not
 * covered by the two percentages. For the same three inputs, the two added margins therefore sum
 * to the height.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Dalrotia.PrivacyPal.UI.Views.User_Controls
{
    public class MarginTopConverter : IMultiValueConverter
    {
        #region IValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double height = (double)values[0];
            double isFinalState = (double)values[1] / 100;
            double isExpanded = (double)values[2] / 100;
            // Example: height 200 with 50 and 100 gives 200 × (1 − 0.5) = 100. Both at 100 give 0,
            // and either at 0 gives the full 200.
            double scrollMarginTop = height * (1-(isFinalState * isExpanded));
            string[] buffer = (parameter is string ? parameter as string : "").Split(',');
            var hasBorders = buffer.Count() == 4;
            return new Thickness((hasBorders ? System.Convert.ToDouble(buffer[0]) : 0), (hasBorders ? System.Convert.ToDouble(buffer[1]) : 0) + scrollMarginTop, (hasBorders ? System.Convert.ToDouble(buffer[2]) : 0), (hasBorders ? System.Convert.ToDouble(buffer[3]) : 0));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
