/*
 * Contract for categorized result items and their check state. The Query calls return only a
 * DefaultResponse and pair with typed reads, such as QueryCategories with GetQueryCategories and
 * QueryBackendSummary with GetBackendSummary; export and set-all also have their own status calls.
 * The client adds IItemsServiceEvents and a non-generic subcategory read, and the host adds the
 * selected info.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IResultItemsServiceBase
    {
        DefaultResponse QueryCategories(QueryCategoriesArgs args);

        QueryCategoriesResponse GetQueryCategories();

        DefaultResponse QuerySubcategoryItems(CategoryArgs args);

        DefaultResponse QueryBackendSummary(BackendSummaryArgs args);

        /// <summary>
        /// Reads the subcategory items as T, which must be a reference type.
        /// </summary>
        QuerySubcategoryItemsResponseByType<T> GetQuerySubcategoryItemsByType<T>()
            where T : class;

        StatusQueryItemsResponse GetItemTypeQuerySubcategoryItems();

        CleanerBackendSummary GetBackendSummary();

        DefaultResponse ExportCategoryItems(ExportCategoryItemsArgs args);

        DefaultResponse GetStatusExportCategoryItems();

        DefaultResponse SetCategoryChecked(SetCategoryCheckedArgs args);

        DefaultResponse SetSubcategoryChecked(SetCategoryCheckedArgs args);

        DefaultResponse SetAllSubcategoryItemsChecked(SetCategoryItemsCheckedArgs args);

        DefaultResponse GetStatusSetCategoryItemsChecked();

        DefaultResponse SetItemChecked(SetItemCheckedArgs args);

        SetItemsCheckedResponse SetItemsChecked(SetItemsCheckedArgs args);

        DefaultResponse ResetAllCategoriesChecked();

        DefaultResponse ResetAllSubcategoryItemsChecked(CategoryArgs args);

        DefaultResponse ExcludeItemFromResult(ExcludeArgs args);
    }

    public interface IResultItemsServiceClient : IResultItemsServiceBase, IItemsServiceEvents
    {
        QuerySubcategoryItemsResponse GetQuerySubcategoryItems();
    }

    public interface IResultItemsServiceHost : IResultItemsServiceBase
    {
        GetSelectedInfoResponse GetSelectedInfo();
    }
}
