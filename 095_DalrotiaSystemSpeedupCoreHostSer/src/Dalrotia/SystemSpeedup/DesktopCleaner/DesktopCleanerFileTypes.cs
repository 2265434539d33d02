/*
 * Supplies the file extensions that count as documents or images. When SupportCustomTypes is on
 * and a file exists, they come from a per-category ini file under the common application data
 * folder; otherwise they come from built-in defaults. Each read of Documents or Images reloads the
 * file and returns a new list, so callers can change the result without touching the stored data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrotia.SystemSpeedup.DesktopCleaner
{
    public static class DesktopCleanerFileTypes
    {
        /// <summary>
        /// Built-in extensions, lower-case with a leading dot. The getters copy them into a new
        /// list, so callers never receive this instance.
        /// </summary>
        private static readonly List<string> DefaultDocumentsExtensions = new List<string>
        {
            ".doc",
            ".xls",
            ".ppt",
            ".docx",
            ".xlsx",
            ".pptx",
            ".pdf",
            ".pdx",
            ".xdp",
            ".pot",
            ".potm",
            ".potx",
            ".pps",
            ".ppsm",
            ".ppsx",
            ".pptm",
            ".docm",
            ".dot",
            ".dotm",
            ".dotx",
            ".wri",
            ".rtf",
            ".odt",
            ".odm",
            ".ott",
            ".wpd",
            ".txt",
            ".tex",
            ".wps",
            ".xps"
        };

        /// <summary>
        /// ".png" appears twice, so the default image list returned to callers contains it twice
        /// too.
        /// </summary>
        private static readonly List<string> DefaultImagesExtensions = new List<string>
        {
            ".bmp",
            ".png",
            ".jpeg",
            ".jpg",
            ".gif",
            ".cam",
            ".crw",
            ".cr2",
            ".dcx",
            ".dds",
            ".emf",
            ".eps",
            ".ps",
            ".iff",
            ".jp2",
            ".jpc",
            ".j2k",
            ".jpf",
            ".jpe",
            ".jpm",
            ".mng",
            ".pbm",
            ".pcd",
            ".pcx",
            ".pgm",
            ".png",
            ".ppm",
            ".psd",
            ".psp",
            ".tga",
            ".raw",
            ".tif",
            ".tiff",
            ".wmf",
            ".awd",
            ".psb",
            ".pdn"
        };

        /// <summary>
        /// Defaults to false. In that state the getters return the built-in lists and the setters
        /// write nothing.
        /// </summary>
        public static bool SupportCustomTypes { get; set; }

        public static List<string> Documents
        {
            get
            {
                // An empty result falls back to the defaults, whether it comes from a missing
                // file, a failed read, custom types being off or a file whose first line is blank.
                // A stored custom list therefore can never come back empty.
                var list = LoadFromFile(DesktopCleanerFileTypeCategory.Documents);
                if (!list.Any())
                {
                    list.AddRange(DefaultDocumentsExtensions);
                }

                return list;
            }

            set
            {
                // Null is ignored. An empty list is still written, but the getter will then return
                // the defaults.
                if (value != null)
                {
                    SaveToFile(DesktopCleanerFileTypeCategory.Documents, value);
                }
            }
        }

        public static List<string> Images
        {
            get
            {
                var list = LoadFromFile(DesktopCleanerFileTypeCategory.Images);
                if (!list.Any())
                {
                    list.AddRange(DefaultImagesExtensions);
                }

                return list;
            }

            set
            {
                if (value != null)
                {
                    SaveToFile(DesktopCleanerFileTypeCategory.Images, value);
                }
            }
        }

        private static string GetFileGroupFileName(DesktopCleanerFileTypeCategory type)
        {
            // The folder part ends in a backslash so the file names below can be joined by
            // concatenation, e.g. C:\ProgramData plus the subfolder plus "DocumentExtensions.ini".
            var dalrotia = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Dalrotia\SystemSpeedup\");
            switch (type)
            {
                case DesktopCleanerFileTypeCategory.Documents:
                    return dalrotia + "DocumentExtensions.ini";
                case DesktopCleanerFileTypeCategory.Images:
                    return dalrotia + "ImageExtensions.ini";
            }

            // Any other category gives an empty name, so File.Exists is false, loading returns an
            // empty list and saving is skipped.
            return string.Empty;
        }

        private static List<string> LoadFromFile(DesktopCleanerFileTypeCategory type)
        {
            var list = new List<string>();
            var fileGroupFileName = GetFileGroupFileName(type);

            // While SupportCustomTypes is false, a custom file is ignored even if it exists.
            if (!File.Exists(fileGroupFileName) || !SupportCustomTypes)
            {
                return list;
            }

            try
            {
                using (var streamReader = File.OpenText(fileGroupFileName))
                {
                    while (true)
                    {
                        var text = streamReader.ReadLine();
                        // Reading stops at the end of the file (ReadLine returns null) or at the
                        // first blank or whitespace-only line, so any lines after a blank one are
                        // dropped; kept lines are not trimmed.
                        if (string.IsNullOrWhiteSpace(text))
                        {
                            break;
                        }

                        list.Add(text);
                    }

                    streamReader.Close();
                }
            }
            catch (Exception)
            {
                // Any read error discards the lines already read, so the getter falls back to the
                // defaults.
                return new List<string>();
            }

            return list;
        }

        private static bool SaveToFile(DesktopCleanerFileTypeCategory type, List<string> extensions)
        {
            try
            {
                var fileGroupFileName = GetFileGroupFileName(type);
                // Writes nothing when custom types are off, yet still returns true. The folder is
                // not created here, so a missing folder makes WriteAllLines throw and the method
                // return false; the setters ignore this result.
                if (SupportCustomTypes && !string.IsNullOrWhiteSpace(fileGroupFileName))
                {
                    File.WriteAllLines(fileGroupFileName, extensions);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Goes through the Documents or Images getter, so each call reloads from disk.
        /// </summary>
        public static List<string> GetExtensions(DesktopCleanerFileTypeCategory type)
        {
            if (type == DesktopCleanerFileTypeCategory.Documents)
            {
                return Documents;
            }

            if (type == DesktopCleanerFileTypeCategory.Images)
            {
                return Images;
            }

            // Any category other than Documents or Images throws.
            throw new ArgumentException("Class of extension not currently supported: " + type);
        }
    }
}
