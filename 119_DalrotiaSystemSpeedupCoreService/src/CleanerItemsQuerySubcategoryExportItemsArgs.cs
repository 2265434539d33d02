using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Exports a subcategory's items; both file name and page title default to empty strings rather
    /// than null.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Arguments for exporting category items
    /// </summary>
    public class CleanerItemsQuerySubcategoryExportItemsArgs : CleanerItemsQuerySubcategoryItemsArgs
    {
        /// <summary>
        /// Gets or sets the name of the export file.
        /// </summary>
        public string ExportFileName = "";

        /// <summary>
        /// Gets or sets the page title.
        /// </summary>
        public string PageTitle = "";
    }
}
