// The converters BootOptimizerResults.xaml names (Views.Converters) and no first-commit file declares; written from that page.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dalrotia.SystemSpeedup.UI.Controllers.ShowMeController { }

namespace Dalrotia.SystemSpeedup.UI.Views.Converters
{
    /// <summary>A list count to Visible when there are items; with the parameter "inverse", Visible when there are none.</summary>
    public class BootOptimizerItemsListCountToVisibilityConversion : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool any = value is int count && count > 0;
            return any != (parameter as string == "inverse") ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>A result item's IsWhiteListed to its icon, or with the parameter "buttonText" to its switch button's text.</summary>
    public class ItemViewModelToIconResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool whiteListed = value is bool b && b;
            if (parameter as string == "buttonText")
                return whiteListed ? Resources.Text.Localization.Remove : Resources.Text.Localization.Add;
            return whiteListed ? Application.Current?.TryFindResource("QuaneTo_Main_RemoveIcon") : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class BooleanInversionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public class StringNotNullOrEmptyToVisibiltyConversion : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
