// The parts of the Optimizer's UI.Styles.Standard assembly (absent from the first commit) that the built
// code and XAML use: the size converter and the window/button classes the views derive from.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;

namespace Dalrotia.Optimizer.UI.Styles.Standard
{
    /// <summary>A byte count as text in the largest unit below 1024 ("1.5 MB"); "NoZero" shows 0 as "-".</summary>
    [ValueConversion(typeof(long), typeof(string))]
    public class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sizes = new[] { Localization.SizeUnitByte, Localization.SizeUnitKB, Localization.SizeUnitMB, Localization.SizeUnitGB, Localization.SizeUnitTB };
            if (value == null) return string.Empty;
            var newSize = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (newSize < 0) return Localization.ValueNotAvailable;
            if (newSize == 0 && "NoZero".Equals(parameter as string)) return "-";
            var orderIndex = 0;
            while (newSize >= 1024 && orderIndex < sizes.Length - 1)
            {
                newSize /= 1024.0;
                orderIndex++;
            }
            return string.Format(culture ?? CultureInfo.CurrentCulture, "{0:n1} {1}", newSize, sizes[orderIndex]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}



namespace Dalrotia.Optimizer.UI.Styles.Windows
{
    /// <summary>The base of the app's own-chrome windows (dialogs, popups).</summary>
    public class CustomWindow : Window
    {
        public CornerRadius Radius { get; set; }
        public bool ResizePossible { get; set; } = true;
        public Thickness WindowMargin { get; set; }
    }
}

namespace Dalrotia.Optimizer.UI.Styles.Buttons
{
    /// <summary>A round button showing an image (set by its style).</summary>
    public class RoundImageButton : Button { }
}
