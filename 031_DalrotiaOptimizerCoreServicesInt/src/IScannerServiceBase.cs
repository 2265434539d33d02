/*
 * Starts a scan with arguments, cancels it, reads its status as a DefaultResponse, and reads typed
 * statistics.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IScannerServiceBase
    {
        DefaultResponse StartScan(ScannerStartScanArgs args);

        DefaultResponse CancelScan();

        DefaultResponse GetStatus();

        ScannerStatisticsResponse GetStatistics();
    }
}
