/*
 * Queries result categories and subcategory items, exports them, and changes which items are
 * checked or excluded. QueryCategories returns only a DefaultResponse, and the categories are then
 * read through GetQueryCategories.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IResultItemsServiceBase
	{
        DefaultResponse QueryCategories(QueryCategoriesArgs args);

        QueryCategoriesResponse GetQueryCategories();

        DefaultResponse QuerySubcategoryItems(CategoryArgs args);

        DefaultResponse QueryBackendSummary();

        /// <summary>
        /// T must be a reference type, and the response is typed by it.
        /// </summary>
        QuerySubcategoryItemsResponseByType<T> GetQuerySubcategoryItemsByType<T>()
            where T : class;

        StatusQueryItemsResponse GetItemTypeQuerySubcategoryItems();

        CleanerBackendSummary GetBackendSummary();

        DefaultResponse ExportCategoryItems(ExportCategoryItemsArgs args);

        DefaultResponse GetStatusExportCategoryItems();

        /// <summary>
        /// SetCategoryChecked and SetSubcategoryChecked take the same argument type.
        /// </summary>
        DefaultResponse SetCategoryChecked(SetCategoryCheckedArgs args);

        DefaultResponse SetSubcategoryChecked(SetCategoryCheckedArgs args);

        DefaultResponse SetAllSubcategoryItemsChecked(SetCategoryItemsCheckedArgs args);

        DefaultResponse GetStatusSetCategoryItemsChecked();

        DefaultResponse SetItemChecked(SetItemCheckedArgs args);

        /// <summary>
        /// Unlike SetItemChecked, which returns a DefaultResponse, this returns a typed response
        /// for the whole set of items.
        /// </summary>
        SetItemsCheckedResponse SetItemsChecked(SetItemsCheckedArgs args);

        DefaultResponse ResetAllCategoriesChecked();

        DefaultResponse ResetAllSubcategoryItemsChecked(CategoryArgs args);

        DefaultResponse ExcludeItemFromResult(ExcludeArgs args);
    }
}
