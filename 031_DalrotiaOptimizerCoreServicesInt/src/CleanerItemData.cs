/*
 * Serializable data shapes for cleaner results. Category data holds subcategory rows, and item
 * rows share the Checked flag and Caption of CleanerItemsCommonData with those subcategories. The
 * remaining types are replies that wrap query results, ranges of items, counts, totals of check
 * changes and exported string lists. All members are public fields rather than properties, and
 * every list starts null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CleanerItemsCommonData
    {
        /// <summary>
        /// This is the current selection state; subcategories keep a separate DefaultChecked field
        /// beside it.
        /// </summary>
        public bool Checked;
        public string Caption;

        public CleanerItemsCommonData()
        {
        }
    }

    [Serializable]
    public class CleanerItemsSubcategoryItemData: CleanerItemsCommonData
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
    }

    [Serializable]
    public class CleanerItemsSubcategoryData: CleanerItemsCommonData
    {
        public string Category;
        public long ItemsCount;
        public long ItemsSize;

        public long ItemsChecked;
        public long ItemsCheckedSize;

        public bool DefaultChecked;
        public string Warning;
        public bool SafeRule;

        public CleanerItemsSubcategoryData()
        {
        }


    }

    /// <summary>
    /// Derives from DefaultResponse rather than CleanerItemsCommonData. Its Caption is therefore
    /// its own field, and each category also carries a Response code, Ok by default.
    /// </summary>
    [Serializable]
    public class CleanerItemsCategoryData: DefaultResponse
    {
        public string Caption;
        public List<CleanerItemsSubcategoryData> Subcategories;

        public CleanerItemsCategoryData()
        {
        }
    }


    [Serializable]
    public class CleanerItemsSubcategoriesSummaryResponse: DefaultResponse
    {
        public long Checked;
        public long Count;
        public long SelectedFileSize;
        public long TotalFileSize;
    }

    [Serializable]
    public class CleanerItemsSubcategoriesCheckResponse: DefaultResponse
    {
        public long ChangedCount;
        public long ChangedSize;
    }

    [Serializable]
    public class CleanerItemsQueryCategoriesResultResponse : DefaultResponse
    {
        public List<CleanerItemsCategoryData> Data;
    }

    [Serializable]
    public class CleanerItemsQuerySubcategoriesResultResponse : DefaultResponse
    {
        public List<CleanerItemsSubcategoryItemData> Data;
    }

    [Serializable]
    public class CleanerItemsSubcategoriesCountResponse: DefaultResponse
    {
        public Int32 Count;
    }

    [Serializable]
    public class CleanerItemsSubcategoriesRangeResponse: DefaultResponse
    {
        /// <summary>
        /// Declared as IList rather than List, so any list implementation may be assigned here.
        /// </summary>
        public IList<CleanerItemsSubcategoryItemData> Data;
    }

    [Serializable]
    public class CleanerItemsSubcategoriesExportListResponse: DefaultResponse
    {
        public List<String> List;
    }
}
