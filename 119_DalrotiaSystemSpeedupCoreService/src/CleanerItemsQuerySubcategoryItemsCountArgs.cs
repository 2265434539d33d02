using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Counts a subcategory's items; empty search column and query mean no filter.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Arguments for counting items in an category
    /// </summary>
    public class CleanerItemsQuerySubcategoryItemsCountArgs : CleanerItemsQuerySubcategoryItemsArgs
    {
        /// <summary>
        /// Gets or sets the search column.
        /// </summary>
        public string SearchColumn = "";

        /// <summary>
        /// Gets or sets the search query.
        /// </summary>
        public string SearchQuery = "";
    }
}
