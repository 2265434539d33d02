using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Arguments for querying a range of items within an category. 
    /// </summary>
    [Serializable]
    public class CleanerItemsQuerySubcategoryRangeArgs : DefaultArgs
    {
        /// <summary>
        /// Zero-based position of the first item in the page.
        /// </summary>
        public int StartIndex;
        /// <summary>
        /// Number of items to return from StartIndex.
        /// </summary>
        public int Count;
        
        /// <summary>
        /// Gets or sets the category identifier.
        /// </summary>
        public string Category;

        /// <summary>
        /// Gets or sets the sub category identifier.
        /// </summary>
        public string Subcategory;
        /// <summary>
        /// Defaults sort by Id in ascending order; empty search fields mean no filter.
        /// </summary>
        public string SortColumn = "Id";
        public string ItemOrder = "Asc";
        public string SearchColumn = "";
        public string SearchQuery = "";
    }
}
