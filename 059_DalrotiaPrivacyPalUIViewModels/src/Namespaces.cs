// Namespaces the view models import that no first-commit file declares (their declarations only), the file-size
// converter of the missing UI.Styles assembly, the shell icon of a file, and the shredder's method list.
namespace Dalrotia.PrivacyPal.UI.Styles.Controls { }
namespace Dalrotia.PrivacyPal.Infrastructure.Presentation.Delegations { }
namespace Dalrotia.PrivacyPal.Infrastructure.Presentation.ViewModel { }

namespace Dalrotia.PrivacyPal.UI.Styles
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>A byte count as "1.5 MB" (binary units).</summary>
    public class FileSizeConverter : IValueConverter
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return string.Empty;
            var size = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            var unit = 0;
            for (; size >= 1024 && unit < Units.Length - 1; unit++)
                size /= 1024;
            return string.Format(culture, "{0:n1} {1}", size, Units[unit]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>The shell's icon of a file (the one Windows associates with it); null for folders and where there is none.</summary>
    public static class ShellIcon2
    {
        public enum IconSize { small, large }

        public static ImageSource GetIcon(string path, IconSize size)
        {
            try
            {
                if (!File.Exists(path)) return null;
                using (var icon = Icon.ExtractAssociatedIcon(path))
                {
                    var side = size == IconSize.small ? 16 : 32;
                    return icon == null ? null : Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(side, side));
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}

namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dalrotia.PrivacyPal.Core.Contracts;

    /// <summary>The deletion methods the shredder offers: one per distinct ShredderMethods value (the short names are
    /// aliases) that the shredder implements, None (no pass) aside.</summary>
    public static class DeletionMethodFactory
    {
        public static List<DeletionMethod> Methods =>
            Enum.GetValues(typeof(ShredderMethods)).Cast<ShredderMethods>().Distinct().Where(m => m != ShredderMethods.None)
                .Select(FileShredder.MethodFor).Where(m => m != null).ToList();

        public static DeletionMethod GetSelectedDeletionMethod(ShredderMethods method) => FileShredder.MethodFor(method);
    }
}
