using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

namespace Dalrotia.SystemSpeedup.DesktopCleaner
{
    /// <summary>
    /// Stores the extensions of the file types that are moved by the Desktop Cleaner feature.
    /// 
    /// One can define their own set of extensions for a group by populating the corresponding persisting file
    /// and then accessing the file types supporting this custom definition as in the public interface.
    /// 
    /// File extensions are listed in different text files. If empty, default file type list is used.
    /// Current folder for files is "%Common AppData%\Dalrotia\SystemSpeedup\". Filenames are:
    /// - DocumentExtensions.ini
    /// - ImageExtensions.ini
    /// </summary>
    public static class DesktopCleanerFileTypes
    {
        /// <summary>
        /// When false, the custom extension files are neither read nor written, so only the
        /// built-in defaults apply.
        /// </summary>
        public static bool SupportCustomTypes { get; set; }

        /// <summary>
        /// Returns an empty string for any category other than Documents and Images; callers treat
        /// that as "no file".
        /// </summary>
        static private string GetFileGroupFileName(DesktopCleanerFileTypeCategory type)
        {
            string directory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Dalrotia\SystemSpeedup\");
            switch (type)
            {
                case DesktopCleanerFileTypeCategory.Documents:
                    return directory + "DocumentExtensions.ini";
                case DesktopCleanerFileTypeCategory.Images:
                    return directory + "ImageExtensions.ini";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reads one extension per line and stops at the first blank or whitespace-only line, so
        /// entries after a gap are ignored. Any read error yields an empty list, which makes the
        /// caller fall back to the defaults.
        /// </summary>
        static private List<string> LoadFromFile(DesktopCleanerFileTypeCategory type)
        {
            List<string> result = new List<string>();
            string file = GetFileGroupFileName(type);

            // do not throw exceptions
            if (!File.Exists(file) || !SupportCustomTypes)
            {
                // An empty result here is not an error; the property getters replace it with the
                // default list.
                return result;
            }

            // list of extensions (each in a line)
            try
            {
                using (StreamReader str = File.OpenText(file))
                {
                    while (true)
                    {
                        string extension = str.ReadLine();
                        if (string.IsNullOrWhiteSpace(extension))
                        {
                            break;
                        }
                        result.Add(extension);
                    }
                    str.Close();
                }
            }
            catch (Exception)
            {
                return new List<string>();
            }

            return result;
        }

        /// <summary>
        /// Returns true even when nothing was written because custom types are off or the category
        /// has no file name; false only when writing throws.
        /// </summary>
        static private bool SaveToFile(DesktopCleanerFileTypeCategory type, List<string> extensions)
        {
            try
            {
                // list of extensions (each in a line)
                string fileName = GetFileGroupFileName(type);

                if (SupportCustomTypes && !string.IsNullOrWhiteSpace(fileName))
                {
                    // Overwrites the whole file; an empty list leaves a file that reads back as
                    // empty, so the defaults apply again.
                    File.WriteAllLines(fileName, extensions);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// List of extensions for Document files.
        ///
        /// Default: .doc, .xls, .ppt, .docx, .xlsx, .pptx, .pdf, .pdx, .xdp, .pot, .potm, .potx, .pps, .ppsm, .ppsx,
        /// 		 .pptm, .docm, .dot, .dotm, .dotx, .wri, .rtf, .odt, .odm, .ott, .wpd, .txt, .tex, .wps, .xps
        /// </summary>
        public static List<string> Documents
        {
            // A new list is built on every read, so changes the caller makes to the returned list
            // are not kept.
            get
            {
                List<string> customTypes = LoadFromFile(DesktopCleanerFileTypeCategory.Documents);
                // Custom entries replace the defaults rather than being added to them.
                if (!customTypes.Any()) { customTypes.AddRange(DefaultDocumentsExtensions); }
                return customTypes;
            }
            set
            {
                if (value != null)
                {
                    SaveToFile(DesktopCleanerFileTypeCategory.Documents, value);
                }
            }
        }

        /// <summary>
        /// List of extensions for Image files.
        /// 
        /// Default: .bmp, .png, .jpeg, .jpg, .gif, .cam, .crw, .cr2, .dcx, .dds, .emf, .eps, .ps, .iff, .jp2, .jpc,
        ///			 .j2k, .jpf, .jpe, .jpm, .mng, .pbm, .pcd, .pcx, .pgm, .png, .ppm, .psd, .psp, .tga, .raw, .tif, .tiff,
        ///  	     .wmf, .awd, .psb, .pdn
        /// </summary>
        public static List<string> Images
        {
            get
            {
                List<string> customTypes = LoadFromFile(DesktopCleanerFileTypeCategory.Images);
                if (!customTypes.Any()) { customTypes.AddRange(DefaultImagesExtensions); }
                return customTypes;
            }
            set
            {
                if (value != null)
                {
                    SaveToFile(DesktopCleanerFileTypeCategory.Images, value);
                }
            }
        }

        /// <summary>
        /// Returns the list of extensions associated with a type.
        /// </summary>
        /// <param name="type">Type of extensions to retrieve.</param>
        /// <returns>A <c>List</c> with extensions belonging to that type.</returns>
        /// <exception cref="ArgumentException">Thrown if the type is unknown.</exception>
        public static List<string> GetExtensions(DesktopCleanerFileTypeCategory type)
        {
            // Documents and Images are the only supported categories; any other value throws.
            if (type == DesktopCleanerFileTypeCategory.Documents)
            {
                return Documents;
            }
            else if (type == DesktopCleanerFileTypeCategory.Images)
            {
                return Images;
            }
            throw new ArgumentException("Class of extension not currently supported: " + type.ToString());
        }

        #region Private Fields
        /// <summary>
        /// Entries are lowercase with a leading dot, because matching compares them against the
        /// lowercased FileInfo.Extension.
        /// </summary>
        static readonly List<string> DefaultDocumentsExtensions = new List<string>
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
        /// ".png" appears twice; this does no harm, since the list is only used for membership
        /// tests.
        /// </summary>
        static readonly List<string> DefaultImagesExtensions = new List<string>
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

        #endregion
    }
}
