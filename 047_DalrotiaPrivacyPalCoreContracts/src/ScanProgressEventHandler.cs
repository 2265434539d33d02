/*
 * Handler signature for scan progress, passing the sender and a scanner status response.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void ScanProgressEventHandler(object sender, ScannerStatusResponse status);
}
