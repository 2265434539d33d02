/*
 * Handler signature for scan-finished notifications, carrying only the sender.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void ScanFinishedEventHandler(object sender);
}
