/*
 * Callback signature for a finished clean; it carries only the sender, with no result data.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void CleanFinishedEventHandler(object sender);
}
