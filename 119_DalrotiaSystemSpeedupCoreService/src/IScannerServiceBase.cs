/*
 * Scanner contract: start, cancel, status and typed statistics; the status comes back only as a
 * DefaultResponse.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IScannerServiceBase
    {
        DefaultResponse StartScan(ScannerStartScanArgs args);

        DefaultResponse CancelScan();

        DefaultResponse GetStatus();

        ScannerStatisticsResponse GetStatistics();
    }
}
