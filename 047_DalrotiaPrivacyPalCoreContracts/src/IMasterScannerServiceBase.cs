/*
 * Scan contract: start with a session and scanners, then poll ScannerStatusResponse.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IMasterScannerServiceBase
    {
        DefaultResponse StartScan(MasterScannerStartScanArgs args);

        ScannerStatusResponse GetStatus();
    }
}
