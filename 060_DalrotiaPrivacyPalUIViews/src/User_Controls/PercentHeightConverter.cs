/*
 * Turns a percentage into a star-sized GridLength. Unless the parameter converts to true, the
 * complement is used, so 30 gives 30* with True and 70* otherwise.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Dalrotia.PrivacyPal.UI.Views.User_Controls
{
    public class PercentHeightConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dblVal = (double)value;

            // Convert.ToBoolean accepts a bool or a string such as "True" or "False".
            if (!System.Convert.ToBoolean(parameter))
            {
                dblVal = 100 - dblVal;
            }

            return new GridLength(dblVal, GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
