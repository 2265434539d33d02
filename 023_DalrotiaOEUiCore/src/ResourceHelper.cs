/*
 * Loads icons, images and text from embedded assembly resources or from icon files. Icon requests
 * are sized from the system's large or small icon metrics. If the loaded icon comes back smaller
 * than requested, a second load at double the size is made. Resources are found by a
 * case-insensitive suffix match on the manifest resource names.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using ServiceStack.Text;

namespace Dalrotia.OE.UiCore
{
    public class ResourceHelper
    {
        public static Icon GetIcon(Assembly assembly, string iconName, IconType type)
        {
            return GetIcon(size => GetIconFromEmbeddedResource(assembly, iconName, size), GetIconSize(type));
        }

        public static Icon GetIcon(string fileName, IconType type)
        {
            return GetIcon(size => new Icon(fileName, size), GetIconSize(type));
        }

        public static string GetImageAsBase64(Assembly assembly, string imageName)
        {
            using (var stream = GetStreamFromEmbeddedResource(assembly, imageName))
            using (var ms = new MemoryStream())
            {
                // The resource stream is copied into memory so the whole image can be encoded as
                // one Base64 string.
                stream.CopyTo(ms);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string GetFile(Assembly assembly, string fileName)
        {
            using (var stream = GetStreamFromEmbeddedResource(assembly, fileName))
            {
                return new StreamReader(stream).ReadToEnd();
            }
        }

        private static Icon GetIcon(Func<Size, Icon> loadIconFunction, Size size)
        {
            var icon = loadIconFunction(size);
            // Example: a 16x16 small-icon request that returns a 16x16 image is kept. One that
            // returns 8x8 causes a reload asking for 32x32, and that second result is returned
            // whatever its size.
            if (icon.Size.Width < size.Width || icon.Size.Height < size.Height)
            {
                size = new Size(size.Width * 2, size.Height * 2);
                icon = loadIconFunction(size);
            }

            return icon;
        }

        private static Size GetIconSize(IconType type)
        {
            // GetSystemMetrics supplies the system's standard width and height for large or small
            // icons.
            return type == IconType.Large
                     ? new Size(NativeMethods.GetSystemMetrics(NativeMethods.SM_CXICON), NativeMethods.GetSystemMetrics(NativeMethods.SM_CYICON))
                     : new Size(NativeMethods.GetSystemMetrics(NativeMethods.SM_CXSMICON), NativeMethods.GetSystemMetrics(NativeMethods.SM_CYSMICON));
        }

        private static Icon GetIconFromEmbeddedResource(Assembly assembly, string imageName, Size size)
        {
            using (Stream stream = GetStreamFromEmbeddedResource(assembly, imageName))
            {
                if (stream != null)
                {
                    return new Icon(stream, size);
                }
            }

            throw new ArgumentException("Icon not found");
        }

        /// <summary>
        /// Returns the stream with the matching resource with the given iconName. If no match, the null stream will be returned.
        /// </summary>
        private static Stream GetStreamFromEmbeddedResource(Assembly assembly, string iconName)
        {
            string[] resourceNames = assembly.GetManifestResourceNames();

            // The leading dot makes the match cover the whole final name segment, so "app.ico"
            // matches "Res.Images.app.ico" but not "Res.Images.myapp.ico".
            string searchValue = "." + iconName;
            foreach (string resourceName in resourceNames)
            {
                // Case insensitive matching because requested icon names may differ in case from
                // the names of the embedded resources.
                if (resourceName.EndsWith(searchValue, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The first matching name in manifest order wins, so when two resources end in
                    // the same name, whichever is listed first is returned.
                    return assembly.GetManifestResourceStream(resourceName);
                }
            }

            // Stream.Null can be read and disposed like any stream. Reading it gives no bytes, so
            // GetFile returns an empty string and GetImageAsBase64 returns an empty Base64 string.
            return Stream.Null;
        }

        internal class NativeMethods
        {
            internal const int SM_CXICON = 11;
            internal const int SM_CYICON = 12;
            internal const int SM_CXSMICON = 49;
            internal const int SM_CYSMICON = 50;

            [DllImport("user32.dll", SetLastError = true)]
            public static extern int GetSystemMetrics(int index);
        }
    }
}
