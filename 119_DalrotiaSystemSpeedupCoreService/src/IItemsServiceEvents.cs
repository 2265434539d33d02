/*
 * Events reporting finished category and subcategory queries, exports and bulk checks, plus
 * backend summary data; the export and set-all events both deliver an EResponse.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IItemsServiceEvents
    {
        event ItemsQueryCategoriesFinishedEventHandler OnQueryCategoriesFinished;

        event ItemsQuerySubcategoryItemsFinishedEventHandler OnQuerySubcategoryItemsFinished;

        event ItemsSubcategoryExportFinishedEventHandler OnExportSubcategoryItemsFinished;

        event ItemsSetAllSubcategoryItemsFinishedEventHandler OnSetSubcategoryItemsFinished;

        event CleanerBackendSummaryEventHandler OnQueryBackendData;
    }
}
