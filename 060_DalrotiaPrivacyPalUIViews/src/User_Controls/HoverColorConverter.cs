/*
 * Multi-binding converter that passes a colour through unchanged when the second value is true and
 * lightens it otherwise. A first value that is not a Color yields null.
 */
using System;
using System.Windows.Data;

using System.Windows.Media.Animation;
using System.Windows;
using System.Globalization;
using System.Windows.Media;

namespace Dalrotia.PrivacyPal.UI.Views.User_Controls
{
    public class HoverColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is Color))
            {
                return null;
            }

            var col = (Color)values[0];
            var buttonHot = (Boolean?)values[1];
            if (buttonHot == true) return col;

            // Each channel gains 33.15, is capped at 255 and is truncated by the byte cast, so 100
            // becomes 133 and 240 becomes 255. Alpha is left as it is.
            col.R = (byte)Math.Min((col.R + 33.15), 255);
            col.G = (byte)Math.Min((col.G + 33.15), 255);
            col.B = (byte)Math.Min((col.B + 33.15), 255);
            return col;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
