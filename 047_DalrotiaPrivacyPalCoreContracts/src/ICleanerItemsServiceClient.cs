/*
 * Adds events carrying the same category, item and summary responses the Get calls return.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface ICleanerItemsServiceClient
        : ICleanerItemsServiceBase
    {
        event CleanerResultCategoriesEventHandler OnResultCategories;
        event CleanerResultItemsEventHandler OnResultItems;
        event CleanerItemsSummaryEventHandler OnItemsSummary;
    }
}
