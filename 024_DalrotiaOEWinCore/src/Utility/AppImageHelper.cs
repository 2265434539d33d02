/*
 * Resolves on-disk paths for app icons under the apps\icons folder of the app-data directory, and
 * falls back to a shared placeholder image whenever an icon is missing. Active icons are returned
 * as found. Inactive icons use a greyscale sibling file with a _grey suffix, which is generated
 * once from the original and reused on later calls.
 */
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Windows.Forms;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
    [Export(typeof(IAppImageHelper))]
    public class AppImageHelper : IAppImageHelper
    {
        public static string IconPlaceHolderPath
        {
            get
            {
                return OeProductInfo.Instance.MakeFullPathInAppDataDirectory(@"apps\icons\_placeholder.png");
            }
        }

        public string GetServiceIconPath(string iconName)
        {
            string activeIconPath = OeProductInfo.Instance.MakeFullPathInAppDataDirectory(@"apps\icons\" + iconName);
            if (SystemIOWrapper.Instance.FileExists(activeIconPath))
            {
                return activeIconPath;
            }

            return IconPlaceHolderPath;
        }

        public string GetInactiveServiceIconPath(string iconName)
        {
            string iconPath = OeProductInfo.Instance.MakeFullPathInAppDataDirectory(@"apps\icons\" + iconName);
            if (SystemIOWrapper.Instance.FileExists(iconPath))
            {
                // Only icon paths that contain .png get a greyscale variant, and the suffix goes
                // before the first occurrence, so icons\mail.png becomes icons\mail_grey.png.
                int filenameEndPosition = iconPath.IndexOf(".png", StringComparison.Ordinal);
                if (filenameEndPosition > -1)
                {
                    string greyScaleIconPath = iconPath.Insert(filenameEndPosition, "_grey");
                    if (SystemIOWrapper.Instance.FileExists(greyScaleIconPath))
                    {
                        return greyScaleIconPath;
                    }

                    // When the greyscale copy cannot be created, the placeholder is returned
                    // rather than the coloured original.
                    if (CreateGreyscaledCopy(iconPath, greyScaleIconPath))
                    {
                        return greyScaleIconPath;
                    }
                }
            }

            return IconPlaceHolderPath;
        }

        private bool CreateGreyscaledCopy(string originalImagePath, string greyScaleImagePath)
        {
            try
            {
                Image originalImage = Image.FromFile(originalImagePath);
                // ToolStripRenderer.CreateDisabledImage produces the faded look Windows Forms uses
                // for disabled tool strip items; any error while loading, converting or saving
                // yields false.
                Image greyScaleImage = ToolStripRenderer.CreateDisabledImage(originalImage);
                greyScaleImage.Save(greyScaleImagePath);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
