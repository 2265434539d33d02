/*
 * Supplies the document and image extension lists that the desktop cleaner works with. Each read
 * of Documents or Images calls LoadFromFile, which reads a per-category ini file under the common
 * application data folder, but only when SupportCustomTypes is on. An empty result falls back to
 * the built-in defaults. Setting either property writes the list back to that file through
 * SaveToFile, again only when SupportCustomTypes is on, and GetExtensions routes a category to the
 * matching property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.DesktopCleaner;

namespace Dalrotia.Optimizer.DesktopCleaner
{
    /// <summary>
    /// Represents a static class with methods for reading the file types handled by the Desktop Cleaner
    /// </summary>
    public static class DesktopCleanerFileTypes
    {
        /// <summary>
        /// Gets the list of document extensions allowed by the Desktop Cleaner
        /// </summary>
        private static readonly List <string> DefaultDocumentsExtensions = new List<string>
            {
                ".doc", ".xls", ".ppt",
                ".docx", ".xlsx", ".pptx", ".pdf", ".pdx", ".xdp", ".pot", ".potm", ".potx", ".pps",
                ".ppsm", ".ppsx", ".pptm",  ".docm", ".dot",
                ".dotm", ".dotx", ".wri", ".rtf", ".odt",
                ".odm", ".ott", ".wpd", ".txt", ".tex", ".wps",
                ".xps"
            }; 

        /// <summary>
        /// Gates both reading and writing of the ini files; when it is false, reads always return
        /// the defaults and writes are dropped.
        /// </summary>
        public static bool SupportCustomTypes { get; set; }

        /// <summary>
        /// Builds the DocumentExtensions.ini or ImageExtensions.ini path inside Dalrotia\Optimizer
        /// under the common application data folder. The trailing separator in the folder part lets
        /// plain concatenation work. Any other category gets an empty name, which File.Exists
        /// rejects, so it loads nothing.
        /// </summary>
        private static string GetFileGroupFileName(DesktopCleanerFileTypeCategory type)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia\\Optimizer\\");
           
            
            switch (type)
            {
                case DesktopCleanerFileTypeCategory.Documents:
                    return path + "DocumentExtensions.ini";
                case DesktopCleanerFileTypeCategory.Images:
                    return path + "ImageExtensions.ini";
            }

            return string.Empty;
        }

        private static List<string> LoadFromFile(DesktopCleanerFileTypeCategory type)
        {
            var ret = new List<string>();

            var fileName = GetFileGroupFileName(type);
            if (!File.Exists(fileName) || !SupportCustomTypes )
                return ret;
            
            try
            {
                using (var sr = File.OpenText(fileName))
                {
                    // Reads one extension per line. Reading stops at the end of the file, where
                    // ReadLine returns null, or at the first blank line, so anything after a blank
                    // line is ignored. Entries are kept as written, with no trimming and no added
                    // leading dot.
                    while (true)
                    {
                        var extension = sr.ReadLine();
                        if (string.IsNullOrWhiteSpace(extension))
                            break;
                        ret.Add(extension);
                    }
                    sr.Close();
                }
            }
            catch (Exception)
            {
                // Any read error discards the lines already read, so the caller falls back to the
                // defaults.
                return new List<string>();
            }

            return ret;
        }

        private static readonly List<string> DefaultImagesExtensions = new List<string>
            {
                 ".bmp", ".png", ".jpeg", ".jpg",
              ".gif", ".cam", ".crw",
              ".cr2", ".dcx", ".dds", ".emf", ".eps",
              ".ps", ".iff", ".jp2", ".jpc", ".j2k", ".jpf",
              ".jpe", ".jpm", ".mng", ".pbm", ".pcd", ".pcx", ".pgm",
              ".png", ".ppm", ".psd", ".psp", ".tga", ".raw", ".tif",
              ".tiff", ".wmf", ".awd", ".psb", ".pdn"
            }; 

        /// <summary>
        /// Gets the list of document extensions allowed by the Desktop Cleaner
        /// </summary>
        public static List<string> Documents
        {
            get
            {
                // A new list is built on every read and the defaults are copied into it, so
                // callers may change the result without touching the stored defaults. An empty or
                // missing file yields the defaults.
                var extensions = LoadFromFile(DesktopCleanerFileTypeCategory.Documents); 
                if (!extensions.Any())
                    extensions.AddRange(DefaultDocumentsExtensions);
                return extensions;
            }
            set
            {
                // Null is ignored. A failed or disabled save goes unnoticed because SaveToFile's
                // result is discarded. Saving an empty list leaves an empty file, which reads back
                // as the defaults.
                if (value != null)
                    SaveToFile(DesktopCleanerFileTypeCategory.Documents, value);
            }
        }


        /// <summary>
        /// Gets the list of image extensions allowed by the Desktop Cleaner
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
                if (value != null)
                    SaveToFile(DesktopCleanerFileTypeCategory.Images, value);
            }
        }

        /// <summary>
        /// Gets a list of extensions from a certain category
        /// </summary>
        /// <param name="type">The extension category</param>
        /// <returns>A list of desired extensions</returns>
        public static List<string> GetExtensions(DesktopCleanerFileTypeCategory type)
        {
            switch (type)
            {
                case DesktopCleanerFileTypeCategory.Documents:
                    return Documents;
                case DesktopCleanerFileTypeCategory.Images:
                    return Images;
                default: throw new ArgumentException("Class of extension not currently supported: " + type);
            }
        }


        private static bool SaveToFile(DesktopCleanerFileTypeCategory type, List<string> extensions)
        {
            try
            {
                // Overwrites the whole file with one extension per line. Any exception, such as a
                // missing folder or denied access, becomes a false return.
                var fileName = GetFileGroupFileName(type); ;
                if (SupportCustomTypes && !string.IsNullOrWhiteSpace(fileName))
                    File.WriteAllLines(fileName, extensions);
            }

            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
