/*
 * Adds scan finished and scan progress events on top of start and poll.
 */
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IMasterScannerServiceClient : IMasterScannerServiceBase
    {
        event ScanFinishedEventHandler OnScanFinished;
        event ScanProgressEventHandler OnScanProgress;
    }
}
