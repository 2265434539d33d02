/*
 * Returns the bound value multiplied by −1 for one-way bindings. The value must be a boxed double,
 * or the cast throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Dalrotia.PrivacyPal.UI.Views.User_Controls
{
    public class NegateValueConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value * -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
