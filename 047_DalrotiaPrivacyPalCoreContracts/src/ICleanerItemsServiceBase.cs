/*
 * Cleaner result operations in pairs: Query calls return only a status, while Get calls return the
 * categories, items or summary data.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface ICleanerItemsServiceBase
    {
        HasCategoriesResponse HasCategories(CleanerHasCategoriesArgs args);

        DefaultResponse QueryResultCategories(CleanerQueryCategoriesArgs args);

        CleanerCategoriesResponse GetResultCategories(CleanerGetResultsArgs args);

        DefaultResponse QueryResultItems(CleanerCategoryArgs args);

        CleanerItemsResponse GetResultItems(CleanerGetResultItemsArgs args);

        DefaultResponse CheckResultCategory(CleanerCategoryCheckArgs args);

        DefaultResponse CheckAllResultCategories(CleanerCategoryCheckAllArgs args);

        DefaultResponse CheckResultItem(CleanerItemCheckArgs args);

        DefaultResponse CheckAllResultItems(CleanerItemCheckAllArgs args);

        /// <summary>
        /// The summary query and get take different argument types: CleanerGetResultItemsArgs here,
        /// CleanerGetResultsArgs for GetItemsSummary.
        /// </summary>
        DefaultResponse QueryItemsSummary(CleanerGetResultItemsArgs args);

        CleanerItemsSummaryResponse GetItemsSummary(CleanerGetResultsArgs args);

        /// <summary>
        /// Takes the same argument type as CheckAllResultItems.
        /// </summary>
        DefaultResponse ResetAllItemsToDefault(CleanerItemCheckAllArgs args);
    }
}
