namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using Infrastructure.Communication.Interface;

    #endregion

    // This interface encapsulates all the functionality exported from the pipe for cleaner items scanning and report.
    // The underlying implementation is contained within the host. 
    // This interface shall not be visible for the UI.

    #region Cleaner Items Service Interface.

    public interface ICleanerItemsServiceCommunication : ICleanerItemsServiceBase
    {
        #region Methods.

        /// <summary>
        /// Each Get method returns the result of a query started through the base interface, so the
        /// query must run first.
        /// </summary>
        CleanerItemsQueryCategoriesResultResponse GetQueryCategoriesResult();

        CleanerItemsQuerySubcategoriesResultResponse GetQuerySubcategoriesResult();

        CleanerItemsSubcategoriesCountResponse GetQuerySubcategoriesItemsCount();

        /// <summary>
        /// Returns a slice of subcategory items, used with the count call to page through large
        /// results.
        /// </summary>
        CleanerItemsSubcategoriesRangeResponse GetQuerySubcategoriesResultRange();

        CleanerItemsSubcategoriesSummaryResponse GetSubcategorySummary();

        DefaultResponse GetCheckAllSubItems();

        CleanerItemsSubcategoriesExportListResponse GetSubcategoryExportList();

        #endregion
    }

    #endregion
}
