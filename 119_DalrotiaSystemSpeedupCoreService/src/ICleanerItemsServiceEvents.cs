/*
 * Four events through which cleaner item results arrive: category data, subcategory data, a
 * subcategory summary, and the state of all sub-items being checked.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ICleanerItemsServiceEvents
    {
        event CleanerItemsQueryCategoryDataEventHandler OnQueryCategoryData;

        event CleanerItemsQuerySubcategoryDataEventHandler OnQuerySubcategoryData;

        event CleanerItemsNewSubcategorySummary OnQuerySubcategorySummary;

        event CleanerItemsQueryAllSubItemsCheckedEventHandler OnQuerySubItemsAllChecked;
    }
}
