/*
 * Analytics calls: screen-shown, click and app-opened events, setting profile properties, and
 * starting periodic profile updates.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IMixpanelService
    {
        DefaultResponse SendShowScreenEvent(MixpanelSendEventArgs args);
        DefaultResponse SendClickEvent(MixpanelSendEventArgs args);
        DefaultResponse SendAppOpenedEvent();
        DefaultResponse UpdateProfileProperty(MixpanelProfilePropertyArgs args);
        DefaultResponse StartPeriodicalProfileUpdate();
    }
}
