/*
 * Callback signatures for cleaner item queries, each receiving its sender plus a payload: a
 * subcategory summary response, exported strings, lists of category or subcategory item data, or a
 * response code for the all-sub-items-checked query.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void CleanerItemsNewSubcategorySummary(object sender, CleanerItemsSubcategoriesSummaryResponse e);
    public delegate void CleanerItemsNewSubcategoryExport(object sender, List<string> e);
    public delegate void CleanerItemsQueryCategoryDataEventHandler(object sender, List<CleanerItemsCategoryData> e);
    public delegate void CleanerItemsQuerySubcategoryDataEventHandler(object sender, List<CleanerItemsSubcategoryItemData> e);
    public delegate void CleanerItemsQueryAllSubItemsCheckedEventHandler(object sender, Core.Services.Interface.EResponse e);
}
