/*
 * Shows and hides HTML notifications; hideAll chooses the scope of hiding, and a settable flag
 * controls whether showing is allowed.
 */
namespace Dalrotia.OE.UiCore
{
    public interface IHtmlNotificationHandler
    {
        bool AllowShowingNotifications { get; set; }
        void HideHtmlNotifications(bool hideAll);
        void ShowHtmlNotification(HtmlNotificationParameter htmlNotificationParameter);
    }
}
