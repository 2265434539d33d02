/*
 * Client-side Mixpanel contract extending the shared base with screen-show, click and app-opened
 * events, each returning a default response.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IMixpanelServiceClient : IMixpanelServiceBase
    {
        DefaultResponse SendShowScreenEvent(MixpanelEventSectionArgs args);

        DefaultResponse SendClickEvent(MixpanelEventSectionArgs args);

        DefaultResponse SendAppOpenedEvent();
    }
}
