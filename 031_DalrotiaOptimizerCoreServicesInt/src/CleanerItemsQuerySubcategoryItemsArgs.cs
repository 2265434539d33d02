/*
 * Defines three queries on a subcategory's items: list them, count them and export them. The count
 * and export types inherit Category and Subcategory from the base type.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CleanerItemsQuerySubcategoryItemsArgs : DefaultArgs
    {
        public string Category;
        public string Subcategory;
    }

    /// <summary>
    /// The search column and query default to empty strings, not null.
    /// </summary>
    [Serializable]
    public class CleanerItemsQuerySubcategoryItemsCountArgs : CleanerItemsQuerySubcategoryItemsArgs
    {
        public string SearchColumn = "";
        public string SearchQuery = "";
    }

    /// <summary>
    /// The export file name and page title default to empty strings, not null.
    /// </summary>
    [Serializable]
    public class CleanerItemsQuerySubcategoryExportItemsArgs : CleanerItemsQuerySubcategoryItemsArgs
    {
        public string ExportFileName = "";
        public string PageTitle = "";
    }
}
