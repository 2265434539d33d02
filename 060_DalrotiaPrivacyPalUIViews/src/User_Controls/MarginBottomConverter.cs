/*
 * Builds a Thickness whose bottom grows with a height scaled by two percentage values. The
 * converter parameter can supply a base margin as four comma-separated numbers.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Dalrotia.PrivacyPal.UI.Views.User_Controls
{
    public class MarginBottomConverter : IMultiValueConverter
    {
        #region IValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double height = (double)values[0];
            double isFinalState = (double)values[1] / 100f;
            double isExpanded = (double)values[2] / 100f;
            // Example: height 200 with values 50 and 100 gives 0.5 × 200 × 1 = 100, which is added
            // to the bottom.
            double marginBottom = isFinalState * height * isExpanded;
            string[] buffer = (parameter is string ? parameter as string : "").Split(',');
            // Any parameter that does not split into exactly four parts, including none, leaves
            // the base margin at zero on all sides.
            var hasBorders = buffer.Count() == 4;
            return new Thickness((hasBorders ? System.Convert.ToDouble(buffer[0]) : 0), (hasBorders ? System.Convert.ToDouble(buffer[1]) : 0), (hasBorders ? System.Convert.ToDouble(buffer[2]) : 0), (hasBorders ? System.Convert.ToDouble(buffer[3]) : 0) + marginBottom);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
