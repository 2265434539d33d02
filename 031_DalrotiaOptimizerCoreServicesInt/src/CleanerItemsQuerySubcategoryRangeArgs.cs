/*
 * Requests a page of Count items starting at StartIndex from one subcategory, with sorting and a
 * search filter.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CleanerItemsQuerySubcategoryRangeArgs : DefaultArgs
    {
        public int StartIndex;

        public int Count;

        public string Category;

        public string Subcategory;

        /// <summary>
        /// If left unset, the page is sorted by "Id" in "Asc" order and has empty search strings.
        /// </summary>
        public string SortColumn = "Id";

        public string ItemOrder = "Asc";

        public string SearchColumn = "";

        public string SearchQuery = "";
    }
}
