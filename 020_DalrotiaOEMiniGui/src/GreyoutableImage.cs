/*
 * Image control that shows its bitmap greyed out while disabled. It swaps Source for a Gray32Float
 * conversion, keeps the original as an opacity mask so transparent areas stay transparent, and
 * dims the control to GreyoutOpacity. Re-enabling unwraps the conversion back to the original
 * bitmap.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dalrotia.OE.MiniGui
{
    public class GreyoutableImage : System.Windows.Controls.Image
    {
        private const double DefaultGreyoutOpacity = 0.4;

        public GreyoutableImage()
        {
            SourceUpdated += OnSourceUpdated;
            IsEnabledChanged += OnIsEnabledChanged;
            // Default of 0.4, so a disabled image is drawn at 40 percent opacity unless the caller
            // sets another value.
            GreyoutOpacity = DefaultGreyoutOpacity;
        }

        public double GreyoutOpacity { get; set; }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            UpdateEnabledStatus(Convert.ToBoolean(dependencyPropertyChangedEventArgs.NewValue));
        }

        private void OnSourceUpdated(object sender, DataTransferEventArgs dataTransferEventArgs)
        {
            UpdateEnabledStatus(IsEnabled);
        }

        private void UpdateEnabledStatus(bool enabled)
        {
            if (!enabled)
            {
                var source = Source as BitmapSource;
                // Only BitmapSource images are greyed; other ImageSource kinds are left unchanged.
                if (source == null) return;

                Source = new FormatConvertedBitmap(source, PixelFormats.Gray32Float, null, 0);
                OpacityMask = new ImageBrush(source);
                Opacity = GreyoutOpacity;
            }
            else
            {
                var source = Source as FormatConvertedBitmap;
                // Only a FormatConvertedBitmap is unwrapped, so an image that was never greyed
                // keeps its source, mask and opacity.
                if (source == null) return;

                Source = source.Source;
                OpacityMask = null;
                Opacity = 1;
            }
        }

    }
}
