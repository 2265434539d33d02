/*
 * Data shapes for cleaner results. CleanerItemsCommonData gives subcategories and items a Checked
 * flag and a Caption. Subcategories add counts and sizes of all items against checked ones, and
 * items add id, location, name, value, size, flags and a warning. Category data lists its
 * subcategories, while items arrive through separate responses. The remaining responses carry
 * category lists, item lists or ranges, a count, a checked summary, check changes or exported
 * strings, each starting with Response Ok.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class CleanerItemsCommonData
    {
        public bool Checked;

        public string Caption;
    }
    
    [System.Serializable]
    public class CleanerItemsSubcategoryItemData : CleanerItemsCommonData
    {
        public long Id;
        public int Type;
        public string Location;
        public string Name;
        public string Value;
        public long Size;
        public int Flags;
        public int Reason;
        public string Warning;
    };

    [System.Serializable]
    public class CleanerItemsSubcategoryData : CleanerItemsCommonData
    {
        public string Category;
        public long ItemsCount;
        public long ItemsSize;
        public long ItemsChecked;
        public long ItemsCheckedSize;
        public bool DefaultChecked;
        public string Warning;
        public bool SafeRule;
    }
    
    /// <summary>
    /// Derives from DefaultResponse rather than CleanerItemsCommonData, so a category carries
    /// Response and the Message strings but no Checked flag. Its Caption is a field of its own.
    /// </summary>
    [System.Serializable]
    public class CleanerItemsCategoryData : DefaultResponse
    {
        public string Caption;
        public List<CleanerItemsSubcategoryData> Subcategories;
    }
    
    [System.Serializable]
    public class CleanerItemsSubcategoriesSummaryResponse : DefaultResponse
    {
        public long Checked;
        public long Count;
        public long SelectedFileSize;
        public long TotalFileSize;
    }

    [System.Serializable]
    public class CleanerItemsSubcategoriesCheckResponse : DefaultResponse
    {
        public long ChangedCount;
        public long ChangedSize;
    }

    [System.Serializable]
    public class CleanerItemsQueryCategoriesResultResponse : DefaultResponse
    {
        public List<CleanerItemsCategoryData> Data;
    }

    [System.Serializable]
    public class CleanerItemsQuerySubcategoriesResultResponse : DefaultResponse
    {
        public List<CleanerItemsSubcategoryItemData> Data;
    };

    [System.Serializable]
    public class CleanerItemsSubcategoriesCountResponse : DefaultResponse
    {
        public int Count;
    }

    [System.Serializable]
    public class CleanerItemsSubcategoriesRangeResponse : DefaultResponse
    {
        /// <summary>
        /// Typed as IList rather than List, unlike the other lists here, so any IList
        /// implementation can fill it.
        /// </summary>
        public IList<CleanerItemsSubcategoryItemData> Data;
    }

    [System.Serializable]
    public class CleanerItemsSubcategoriesExportListResponse : DefaultResponse
    {
        public List<string> List;
    }
}
