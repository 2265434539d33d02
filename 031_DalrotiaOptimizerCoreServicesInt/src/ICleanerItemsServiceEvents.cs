/*
 * Events for cleaner item queries: category data, subcategory data, subcategory summaries, and
 * whether all sub-items are checked.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ICleanerItemsServiceEvents
    {
        event CleanerItemsQueryCategoryDataEventHandler OnQueryCategoryData;

        event CleanerItemsQuerySubcategoryDataEventHandler OnQuerySubcategoryData;

        event CleanerItemsNewSubcategorySummary OnQuerySubcategorySummary;

        event CleanerItemsQueryAllSubItemsCheckedEventHandler OnQuerySubItemsAllChecked;
    }
}
