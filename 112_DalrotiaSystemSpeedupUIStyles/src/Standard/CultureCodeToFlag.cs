/*
 * Maps a culture code string to a flag image resource for a WPF binding, using the running
 * application's resources. Missing flags are logged and give null, and converting back is not
 * supported.
 */
namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using Dalrotia.Optimizer.Common.Tools;

    public class CultureCodeToFlag : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var lang = value as string;
            if (lang == null || Application.Current == null)
            {
                return null;
            }

            try
            {
                // The key is "imgFlag" plus the code's last two characters, so "en-US" gives
                // "imgFlagUS". Codes shorter than two characters throw inside Substring, and so do
                // keys FindResource cannot find; both cases are caught below.
                return Application.Current.FindResource("imgFlag" + lang.Substring(lang.Length - 2, 2));
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.UI, string.Format("Can't find flag for culture code {0}, error: {1}", lang, ex.Message));
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
