/*
 * Contract for browsing and checking cleaner results by category and subcategory. The Query calls
 * return only a DefaultResponse, and the typed results come from the Get calls, such as
 * QueryCategoryResults with GetQueryCategoriesResult, or QuerySubcategoriesResultRange with
 * GetQuerySubcategoriesResultRange. The Set calls mark all, safe, single or several items as
 * checked, two Reset calls act on category and subcategory checks, and DeleteSubcategoryItems
 * removes items.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ICleanerItemsServiceBase
    {
        DefaultResponse QueryCategoryResults();

        DefaultResponse QuerySubcategoryItems(CleanerItemsQuerySubcategoryItemsArgs args);

        /// <summary>
        /// Takes the same count argument type as IItemsProvider.FetchCount; the count itself is
        /// read back through GetQuerySubcategoriesItemsCount.
        /// </summary>
        DefaultResponse QuerySubcategoriesItemsCount(CleanerItemsQuerySubcategoryItemsCountArgs args);

        DefaultResponse QuerySubcategoriesResultRange(CleanerItemsQuerySubcategoryRangeArgs args);

        DefaultResponse QuerySubcategorySummary(CleanerItemsQuerySubcategoryItemsArgs args);

        DefaultResponse QuerySubcategoryExportList(CleanerItemsQuerySubcategoryExportItemsArgs args);

        DefaultResponse SetAllCategoryChecked(CleanerItemsQuerySetValuesArgs args);

        DefaultResponse SetSubcategoryChecked(CleanerItemsQuerySetSubcategoryValueArgs args);

        DefaultResponse SetSafeCategoriesChecked();

        DefaultResponse SetAllSubcategoryItemsChecked(CleanerItemsQuerySetSubcategoryValueArgs args);

        DefaultResponse SetSubcategoryItemChecked(CleanerItemsQuerySetValueArgs args);

        /// <summary>
        /// Unlike the other Set calls, this one returns a typed
        /// CleanerItemsSubcategoriesCheckResponse directly.
        /// </summary>
        CleanerItemsSubcategoriesCheckResponse SetSubcategoryItemsChecked(CleanerItemsQuerySetCheckedArgs args);

        DefaultResponse DeleteSubcategoryItems(CleanerItemsDeleteSubcategoryItemsArgs args);

        DefaultResponse ResetAllCategoryChecked(CleanerItemsResetAllCategoryCheckedArgs args);

        DefaultResponse ResetAllSubcategoryItemsChecked(CleanerItemsQuerySubcategoryItemsArgs args);

        CleanerItemsQueryCategoriesResultResponse GetQueryCategoriesResult();

        CleanerItemsQuerySubcategoriesResultResponse GetQuerySubcategoriesResult();

        CleanerItemsSubcategoriesCountResponse GetQuerySubcategoriesItemsCount();

        CleanerItemsSubcategoriesRangeResponse GetQuerySubcategoriesResultRange();

        CleanerItemsSubcategoriesSummaryResponse GetSubcategorySummary();

        DefaultResponse GetCheckAllSubItems();

        CleanerItemsSubcategoriesExportListResponse GetSubcategoryExportList();
    }
}
