/*
 * Drives the cleaner result lists in two steps. Most Query and Set methods return only a
 * DefaultResponse, and the typed data is read back through the matching Get methods, for example
 * QuerySubcategoriesItemsCount followed by GetQuerySubcategoriesItemsCount. Checking can be
 * changed for all categories, for one subcategory, for one item or for a set of items, and can be
 * reset per category or per subcategory.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface ICleanerItemsServiceBase
	{
	    DefaultResponse QueryCategoryResults();

        DefaultResponse QuerySubcategoryItems(CleanerItemsQuerySubcategoryItemsArgs args);

        DefaultResponse QuerySubcategoriesItemsCount(CleanerItemsQuerySubcategoryItemsCountArgs args);

        DefaultResponse QuerySubcategoriesResultRange(CleanerItemsQuerySubcategoryRangeArgs args);

        /// <summary>
        /// Takes the same argument type as QuerySubcategoryItems and
        /// ResetAllSubcategoryItemsChecked.
        /// </summary>
        DefaultResponse QuerySubcategorySummary(CleanerItemsQuerySubcategoryItemsArgs args);

        DefaultResponse QuerySubcategoryExportList(CleanerItemsQuerySubcategoryExportItemsArgs args);

        DefaultResponse SetAllCategoryChecked(CleanerItemsQuerySetValuesArgs args);

        DefaultResponse SetSubcategoryChecked(CleanerItemsQuerySetSubcategoryValueArgs args);

        /// <summary>
        /// Takes no arguments, unlike the other Set methods.
        /// </summary>
        DefaultResponse SetSafeCategoriesChecked();

        DefaultResponse SetAllSubcategoryItemsChecked(CleanerItemsQuerySetSubcategoryValueArgs args);

        DefaultResponse SetSubcategoryItemChecked(CleanerItemsQuerySetValueArgs args);

        /// <summary>
        /// Unlike the other Set methods, this returns a typed check response directly instead of a
        /// DefaultResponse.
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

        /// <summary>
        /// Returns a DefaultResponse rather than a typed result, unlike the other Get methods.
        /// </summary>
        DefaultResponse GetCheckAllSubItems();

        CleanerItemsSubcategoriesExportListResponse GetSubcategoryExportList();
	}
}
