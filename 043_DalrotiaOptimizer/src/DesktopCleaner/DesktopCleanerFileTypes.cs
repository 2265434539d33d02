/*
 * Supplies the document and image extension lists used to pick files by category, either from
 * per-category text files under the common application data folder or from built-in defaults. Each
 * property read goes through LoadFromFile, which returns an empty list unless SupportCustomTypes
 * is on and the file exists, and an empty result makes the getter fall back to the defaults.
 * Property writes go through SaveToFile, which writes only when SupportCustomTypes is on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrotia.Optimizer.DesktopCleaner
{
    /// <summary>
    /// A helper class to load and save file extensions
    /// </summary>
    public static class DesktopCleanerFileTypes
    {
        /// <summary>
        /// Fallback list that is copied into a fresh list on each read, so callers that change the
        /// returned list never alter it. Entries are lowercase with a leading dot.
        /// </summary>
        private static readonly List<string> DefaultDocumentsExtensions = new List<string> {
            ".doc", ".xls", ".ppt", ".docx", ".xlsx", ".pptx", ".pdf", ".pdx", ".xdp", ".pot",
            ".potm", ".potx", ".pps", ".ppsm", ".ppsx", ".pptm", ".docm", ".dot", ".dotm", ".dotx",
            ".wri", ".rtf", ".odt", ".odm", ".ott", ".wpd", ".txt", ".tex", ".wps", ".xps" };
        private static readonly List<string> DefaultImagesExtensions = new List<string> {
            ".bmp", ".png", ".jpeg", ".jpg", ".gif", ".cam", ".crw", ".cr2", ".dcx", ".dds",
            ".emf", ".eps", ".ps", ".iff", ".jp2", ".jpc", ".j2k", ".jpf", ".jpe", ".jpm", ".mng",
            ".pbm", ".pcd", ".pcx", ".pgm", ".png", ".ppm", ".psd", ".psp", ".tga", ".raw", ".tif",
            ".tiff", ".wmf", ".awd", ".psb", ".pdn" };

        /// <summary>
        /// Enables loading and saving of custom extension lists from/to files
        /// </summary>
        public static bool SupportCustomTypes
        {
            // Starts as false, so until it is set to true, reads give the defaults and writes
            // touch no file.
            get; set;
        }

        private static string GetFileGroupFileName(DesktopCleanerFileTypeCategory type)
        {
            // Path.Combine keeps the trailing backslash, so the plain concatenation below yields,
            // for example, the common application data folder followed by
            // Dalrotia\Optimizer\ImageExtensions.ini.
            var path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Dalrotia\\Optimizer\\");
            switch (type)
            {
                case DesktopCleanerFileTypeCategory.Documents:
                    return path + "DocumentExtensions.ini";
                case DesktopCleanerFileTypeCategory.Images:
                    return path + "ImageExtensions.ini";
                // Any other category maps to an empty name. File.Exists returns false for it when
                // loading, and SaveToFile skips it when writing.
                default:
                    return string.Empty;
            }
        }

        private static List<string> LoadFromFile(DesktopCleanerFileTypeCategory type)
        {
            var result = new List<string>();
            var filename = GetFileGroupFileName(type);
            // Checked before any read, so either a missing file or disabled custom types gives an
            // empty list, and the caller then uses the defaults.
            if (!File.Exists(filename) || !SupportCustomTypes)
                return result;
            try
            {
                using (var sw = File.OpenText(filename))
                {
                    while (true)
                    {
                        var ext = sw.ReadLine();
                        // Reading stops at end of file (ReadLine returns null) or at the first
                        // empty or whitespace-only line, so any lines after a blank line are
                        // ignored. Lines are kept exactly as written, without trimming or
                        // lowercasing.
                        if (string.IsNullOrWhiteSpace(ext))
                            break;
                        result.Add(ext);
                    }
                    sw.Close();
                }
            }
            catch (Exception)
            {
                // A read failure discards any lines already read, so the getter falls back to the
                // full default list.
                return new List<string>();
            }
            return result;
        }

        private static bool SaveToFile(DesktopCleanerFileTypeCategory type, List<string> extensions)
        {
            try
            {
                var filename = GetFileGroupFileName(type);

                if (SupportCustomTypes && !string.IsNullOrWhiteSpace(filename))
                {
                    File.WriteAllLines(filename, extensions);
                }
            }
            catch (Exception)
            {
                return false;
            }

            // True is also returned when nothing was written because custom types are off or the
            // category has no file name. False follows only from an exception.
            return true;
        }

        /// <summary>
        /// Getter/setter for list of document extensions
        /// </summary>
        public static List<string> Documents
        {
            get
            {
                var extensions = LoadFromFile(DesktopCleanerFileTypeCategory.Documents);
                // Example: a file whose first line is blank yields an empty list, so all 30
                // default document extensions are returned.
                if (!extensions.Any())
                    extensions.AddRange(DefaultDocumentsExtensions);
                return extensions;
            }
            set
            {
                if(value == null)
                {
                    // A null list is ignored rather than written. SaveToFile's result is not
                    // passed on to the caller.
                    return;
                }
                SaveToFile(DesktopCleanerFileTypeCategory.Documents, value);
            }
        }

        /// <summary>
        /// Getter / setter for List of image extensions
        /// </summary>
        public static List<string> Images
        {
            get
            {
                var extensions = LoadFromFile(DesktopCleanerFileTypeCategory.Images);
                if (!extensions.Any())
                    extensions.AddRange(DefaultImagesExtensions);
                return extensions;
            }
            set
            {
                if(value == null)
                {
                    return;
                }
                SaveToFile(DesktopCleanerFileTypeCategory.Images, value);
            }
        }

        /// <summary>
        /// Getter for file extensions based on file type
        /// </summary>
        /// <param name="type">file type category</param>
        /// <returns>Related file types</returns>
        public static List<string> GetExtensions(DesktopCleanerFileTypeCategory type)
        {
            switch (type)
            {
                case DesktopCleanerFileTypeCategory.Documents:
                    return Documents;

                case DesktopCleanerFileTypeCategory.Images:
                    return Images;

                default:
                    // Only the two categories backed by properties are supported. Each call
                    // rereads the file through the property getter rather than caching the list.
                    throw new ArgumentException("Class of extension not currently supported: " + type);
            }
        }
    }
}
