/*
 * Analytics contract: one call sending a MixpanelSendEventArgs event.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IMixpanelServiceBase
    {
        DefaultResponse SendEvent(MixpanelSendEventArgs args);
    }
}
