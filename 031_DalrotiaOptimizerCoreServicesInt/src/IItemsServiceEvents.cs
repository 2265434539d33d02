/*
 * Declares the finished-event delegates for item queries, and an interface that groups them with
 * the backend summary event. Category results arrive as a list of ResultCategory, and subcategory
 * items arrive as a query response. Export and set-all completion arrive as an EResponse.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public delegate void ItemsQueryCategoriesFinishedEventHandler(object sender, List<ResultCategory> e);

    public delegate void ItemsQuerySubcategoryItemsFinishedEventHandler(object sender, QuerySubcategoryItemsResponse e);

    public delegate void ItemsSubcategoryExportFinishedEventHandler(object sender, EResponse e);

    public delegate void ItemsSetAllSubcategoryItemsFinishedEventHandler(object sender, EResponse e);

    public interface IItemsServiceEvents
    {
        event ItemsQueryCategoriesFinishedEventHandler OnQueryCategoriesFinished;

        event ItemsQuerySubcategoryItemsFinishedEventHandler OnQuerySubcategoryItemsFinished;

        event ItemsSubcategoryExportFinishedEventHandler OnExportSubcategoryItemsFinished;

        event ItemsSetAllSubcategoryItemsFinishedEventHandler OnSetSubcategoryItemsFinished;

        event CleanerBackendSummaryEventHandler OnQueryBackendData;
    }
}
