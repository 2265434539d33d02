using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Counts are per issue block, not per raw entry; Checked values track the user's current
    /// selection.
    /// </summary>
    [Serializable]
    public class ResultSubcategory : ResultItemsCommonData
    {
        /// <summary>
        /// RtoResultCategory
        /// </summary>
        public string Category;
        /// <summary>
        /// ResultType
        /// </summary>
        public string Subcategory;
        /// <summary>
        /// Count of issue blocks eg
        /// Recycle bin (2) <--
        ///     Setup file /tmp/a1
        ///     Backup file /tmp/b2
        ///
        /// no need to store indvidual count for specified issues
        /// as e.g. Registry entry for 1 issue block can be even
        /// over 1000 individual entries (permission / dll conflicts i.e.)
        /// </summary>
        public long ItemsCount;
        public long ItemsSize;
        public long ItemsChecked;
        public long ItemsCheckedSize;
        public string Warning;
        public string Backend;
    }

    /// <summary>
    /// A named category that groups its subcategories.
    /// </summary>
    [Serializable]
    public class ResultCategory
    {
        /// <summary>
        /// RtoResultCategory
        /// </summary>
        public string CategoryName;
        public List<ResultSubcategory> Subcategories;
    }

    [Serializable]
    public class QueryCategoriesResponse : DefaultResponse
    {
        public List<ResultCategory> Categories;
    }

    /// <summary>
    /// Items come typed as the base ResultItem; ItemType tells which subclass to expect.
    /// </summary>
    [Serializable]
    public class QuerySubcategoryItemsResponse : DefaultResponse
    {
        //ResultType as &Type
        public ResultItemType ItemType;
        public List<ResultItem> Items;
    }

    /// <summary>
    /// Same as the response above, but with the items in their concrete type T.
    /// </summary>
    [Serializable]
    public class QuerySubcategoryItemsResponseByType<T> : DefaultResponse
    {
        public List<T> Items;
    }

    [Serializable]
    public class StatusQueryItemsResponse : DefaultResponse
    {
        public ResultItemType ItemType;
    }

    /// <summary>
    /// Number and total size of the items that are currently selected.
    /// </summary>
    [Serializable]
    public class GetSelectedInfoResponse : DefaultResponse
    {
        public long ItemsCount;
        public long ItemsSize;
    }

    /// <summary>
    /// Per-backend totals of checked and found items and their sizes.
    /// </summary>
    [Serializable]
    public class BackendSummary
    {
        public string Backend { get; set; }
        public long Checked;
        public long Count;
        public long SelectedFileSize;
        public long TotalFileSize;
    }

    [Serializable]
    public class CleanerBackendSummary : DefaultResponse
    {
        public List<BackendSummary> BackendSummaries { get; set; }
    }

    /// <summary>
    /// How many items, and how many bytes, a check or uncheck changed.
    /// </summary>
    [Serializable]
    public class SetItemsCheckedResponse : DefaultResponse
    {
        public long ChangedCount;
        public long ChangedSize;
    }

    /// <summary>
    /// Cleaner progress together with the running item count and size.
    /// </summary>
    [Serializable]
    public class MasterCleanerStatistics
    {
        public int Progress { get; set; }
        public long Items { get; set; }
        public long Size { get; set; }
    }
}
