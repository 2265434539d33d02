/*
 * Analytics contract for sending screen, click and app-opened events to Mixpanel, updating a
 * profile property and starting periodic profile updates.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using Infrastructure.Communication.Interface;

    public interface IMixpanelService
    {
        DefaultResponse SendShowScreenEvent(MixpanelSendEventArgs args);

        DefaultResponse SendClickEvent(MixpanelSendEventArgs args);

        DefaultResponse SendAppOpenedEvent();

        DefaultResponse UpdateProfileProperty(MixpanelProfilePropertyArgs args);

        DefaultResponse StartPeriodicalProfileUpdate();
    }
}
