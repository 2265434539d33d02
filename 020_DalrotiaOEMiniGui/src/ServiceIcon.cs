/*
 * Supplies the image for a service icon, loading it on the first read of ImageSource from the
 * icons folder under the application data directory. A missing name or a file that cannot be
 * loaded yields null, and null is not cached, so every later read retries the load until the file
 * can be read.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dalrotia.OE.MiniGui
{
    public class ServiceIcon : PropertyChangedNotifier
    {
        private readonly IImageSourceLoader imageSourceLoader;
        private readonly IOeProductInfo oeProductInfo;
        private readonly string iconName;
        private ImageSource imageSource;
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public ServiceIcon(string iconName, IImageSourceLoader imageSourceLoader, IOeProductInfo oeProductInfo)
        {
            this.iconName = iconName;
            this.imageSourceLoader = imageSourceLoader;
            this.oeProductInfo = oeProductInfo;
        }

        public ImageSource ImageSource
        {
            get { return imageSource ?? (imageSource = LoadImage(iconName)); }
        }

        public static ServiceIcon GetPlaceholder(IImageSourceLoader imageSourceLoader, IOeProductInfo oeProductInfo)
        {
            // Uses the same folder lookup as any other icon, with a fixed file name.
            return new ServiceIcon("_placeholder.png", imageSourceLoader, oeProductInfo);
        }

        private ImageSource LoadImage(string imageName)
        {
            // A null or empty name returns null without logging or touching the file system.
            if (!IsImageNameValid(imageName))
            {
                return null;                
            }

            var filePath = this.oeProductInfo.MakeFullPathInAppDataDirectory("apps\\icons\\" + imageName);            
            BitmapSource imageSource;
            if (imageSourceLoader.TryLoadFromFile(filePath, out imageSource))
            {
                return imageSource;
            }

            // Logged on each failed read, because the null result leaves the field empty and the
            // next read repeats the load.
            this.logger.Value.Warn("Unable to load bitmap from path {0}. Fallback to placeholder-icon until icon " +
                                   "is downloaded", filePath);
            return null;
        }

        private bool IsImageNameValid(string imageName)
        {
            return !string.IsNullOrEmpty(imageName);
        }
    }
}
