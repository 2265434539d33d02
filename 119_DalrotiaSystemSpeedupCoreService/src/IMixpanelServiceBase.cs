/*
 * Contract for sending Mixpanel events; the host alone adds a heartbeat.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IMixpanelServiceBase
    {
        DefaultResponse SendEvent(MixpanelSendEventArgs args);
    }

    public interface IMixpanelServiceHost : IMixpanelServiceBase
    {
        DefaultResponse Heartbeat();
    }
}
