using System;
using System.IO;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    /// <summary>
    /// List of methods to determine the file type.
    /// </summary>
    public static class FileType
    {
        /// <summary>
        /// Determines whether the specified path is image.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>
        /// 	<c>true</c> if the file is an image; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsImage(string path)
        {
            if (!File.Exists(path)) return false;

            // Matching is case-sensitive: "a.Jpg" returns false. A file that does not exist
            // returns false before the extension is checked.
            return path.EndsWith(".jpg") || path.EndsWith(".JPG") ||
                    path.EndsWith(".jpeg") || path.EndsWith(".JPEG") ||
                    path.EndsWith(".png") || path.EndsWith(".PNG");
        }
    }
}
