/*
 * Maps a nullable bool to Visibility for one-way bindings. Only true gives Visible, while false or
 * null gives Hidden, which keeps the element's layout space, unlike Collapsed. ConvertBack is not
 * supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Dalrotia.PrivacyPal.UI.Views.User_Controls
{
    public class BoolToVisHidden : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? var = (bool?)value;
            return (var != true ? Visibility.Hidden : Visibility.Visible);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
