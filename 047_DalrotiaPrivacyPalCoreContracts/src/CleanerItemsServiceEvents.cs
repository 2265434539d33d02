/*
 * Callback signatures for the cleaner items client, each passing the sender and one response:
 * summary, categories or items.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void CleanerItemsSummaryEventHandler(object sender, CleanerItemsSummaryResponse summary);

    public delegate void CleanerResultCategoriesEventHandler(object sender, CleanerCategoriesResponse categories);

    public delegate void CleanerResultItemsEventHandler(object sender, CleanerItemsResponse items);
}
