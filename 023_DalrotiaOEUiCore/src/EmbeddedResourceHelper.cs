using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using ServiceStack.Text;
using ServiceStack;

namespace Dalrotia.OE.UiCore
{
    public class EmbeddedResourceHelper
    {
        internal class NativeMethods
        {
            [DllImport("user32.dll", SetLastError = true)]
            public static extern int GetSystemMetrics(int index);

            internal const int SM_CXICON = 11;
            internal const int SM_CYICON = 12;
            internal const int SM_CXSMICON = 49;
            internal const int SM_CYSMICON = 50;
        }

        public static Icon GetIcon(Assembly assembly, string iconName, IconType type)
        {
            // Only the requested size depends on type. The name lookup is the same for every type.
            return GetIcon(assembly, iconName, GetIconSize(type));
        }

        public static string GetImageAsBase64(Assembly assembly, string imageName)
        {
            using (var stream = GetStreamFromEmbeddedResource(assembly, imageName))
                using (var memoryStream = new MemoryStream())
            {
                // ServiceStack's CopyTo is called as a static method here.
                StreamExtensions.CopyTo(stream, memoryStream);
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        public static string GetFile(Assembly assembly, string fileName)
        {
            using (var fileStream = GetStreamFromEmbeddedResource(assembly, fileName))
            using (var streamReader = new StreamReader(fileStream))
            {
                return streamReader.ReadToEnd();
            }
        }

        private static Icon GetIcon(Assembly assembly, string name, Size size)
        {
            // The size passed in is the preferred size, and the icon returned may be smaller than
            // it.
            var icon = GetIconFromEmbeddedResource(assembly, name, size);
            //The header does not contain icons in the desired resolution.
            if(icon.Size.Width < size.Width || icon.Size.Height < size.Height)
            {
                // The size is doubled once, so a 16x16 request becomes 32x32. The second result is
                // returned without checking its size again.
                size = new Size(size.Width * 2, size.Height * 2);
                icon = GetIconFromEmbeddedResource(assembly, name, size);
            }
            return icon;
        }
        //Checking for the *exact* icon size is not enough! There are scenarios where it could be that while Windows is 
        //scaling to like 125%,150% or similar, it doesn't like to allow to show icons with their original size.
        //If icon is found to be missing, loading of bigger icon for higher resolution will take place, and it will eventually be 
        //reduced for better WYSWYG.
        private static Size GetIconSize(IconType type)
        {
            // SystemTray uses the small icon metrics, and every other type uses the standard icon
            // metrics, so the requested size follows the current display settings.
            return type == IconType.SystemTray
                ? new Size(NativeMethods.GetSystemMetrics(NativeMethods.SM_CXSMICON),
                    NativeMethods.GetSystemMetrics(NativeMethods.SM_CYSMICON))
                : new Size(NativeMethods.GetSystemMetrics(NativeMethods.SM_CXICON),
                    NativeMethods.GetSystemMetrics(NativeMethods.SM_CYICON));
        }

        private static Icon GetIconFromEmbeddedResource(Assembly assembly, string imageName, Size size)
        {
            using (var stream = GetStreamFromEmbeddedResource(assembly, imageName))
            {
                if (stream != null)
                {
                    return new Icon(stream, size);
                }
            }

            throw new ArgumentException("Icon not found");
        }

        private static Stream GetStreamFromEmbeddedResource(Assembly assembly, string iconName)
        {
            string[] resourceNames = assembly.GetManifestResourceNames();
            var iconNameWithDot = "." + iconName;
            foreach (string resourceName in resourceNames)
            {
                // The first manifest name in enumeration order that ends with the name wins,
                // ignoring case. The leading dot keeps "logo.png" from matching "mylogo.png", but
                // the same file name in two folders still resolves to one of them.
                if (resourceName.EndsWith(iconNameWithDot, StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly.GetManifestResourceStream(resourceName);
                }
            }
            // No match yields Stream.Null, an empty stream rather than null, so GetImageAsBase64
            // and GetFile return an empty string for an unknown name.
            return Stream.Null;
        }
    }
}
