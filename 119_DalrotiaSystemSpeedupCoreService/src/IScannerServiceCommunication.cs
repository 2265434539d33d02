namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using Infrastructure.Communication.Interface;

    #endregion

    // This interface encapsulates all the functionality exported from the pipe for scanning.
    // The underlying implementation is contained within the host. 
    // This interface shall not be visible for the UI.
    public interface IScannerServiceCommunication : IScannerServiceBase
    {
        #region Methods.

        /// <summary>
        /// Scan state is polled through these calls while the host raises start and finish events
        /// separately.
        /// </summary>
        DefaultResponse GetStatus();

        ScannerStatisticsResponse GetStatistics(ScannerGetStatisticsArgs args);

        #endregion
    }
}
