/*
 * Host-side Mixpanel contract that adds only a heartbeat call to the shared base.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IMixpanelServiceHost : IMixpanelServiceBase
    {
        DefaultResponse Heartbeat();
    }
}
