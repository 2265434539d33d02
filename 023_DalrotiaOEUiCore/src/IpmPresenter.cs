/*
 * Shows at most one in-product message window at a time and suppresses HTML notifications while it
 * is open. Show runs on the UI thread. If a window is already up, it remembers the new request and
 * closes the current window, and the close handler then shows the remembered one. Only the most
 * recent pending request is kept, and notifications are allowed again only once a window closes
 * with nothing pending.
 */
using System;
using System.Windows.Forms;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
    public class IpmPresenter : IIpmPresenter
    {
        private class IpmShowParameters
        {
            public Ipm Ipm { get; set; }
            public string HtmlContent { get; set; }
            public string IpmId { get; set; }
        }

        public event EventHandler<IpmClosedEventArgs> IpmClosed;

        private readonly IIpmWindowFactory ipmWindowFactory;
        private readonly IHtmlNotificationHandler htmlNotificationHandler;
        private IpmShowParameters queuedIpm;
        private IIpmWindow ipmWindow;

        public IpmPresenter(IIpmWindowFactory ipmWindowFactory, IHtmlNotificationHandler htmlNotificationHandler)
        {
            this.ipmWindowFactory = ipmWindowFactory;
            this.htmlNotificationHandler = htmlNotificationHandler;
        }
        public void Show(Ipm ipm, string htmlContent, string ipmId)
        {
            UiThreadHelper.InvokeUiThread(() =>
            {
                if (ipmWindow != null)
                {
                    // Overwrites any earlier pending request, so of several Show calls during one
                    // open window only the last is displayed.
                    queuedIpm = new IpmShowParameters
                    {
                        HtmlContent = htmlContent,
                        Ipm = ipm,
                        IpmId = ipmId
                    };
                    ipmWindow.Close();
                    return;
                }
                ShowInternal(ipm, htmlContent, ipmId);
            });
        }

        private void ShowInternal(Ipm ipm, string htmlContent, string ipmId)
        {
            // Notifications are disabled first and then hidden, so new ones cannot appear over the
            // message while it is shown.
            htmlNotificationHandler.AllowShowingNotifications = false;
            htmlNotificationHandler.HideHtmlNotifications(true);
            // The campaign id is preferred as the window's tracking id, falling back to the
            // tracking id when it is null.
            var newIpmWindow = ipmWindowFactory.CreateIpmWindow(ipmId, htmlContent, ipm.CampaignId ?? ipm.TrackingId, ipm.Category);
            newIpmWindow.IpmClosed += OnIpmClosed;
            ipmWindow = newIpmWindow;
            newIpmWindow.Show(TimeSpan.FromSeconds(ipm.Duration),
                ipm.Position == Ipm.DisplayPosition.NotificationArea
                    ? WindowPosition.BottomRight
                    : WindowPosition.TopLeft);
        }

        /// <summary>
        /// Ignores senders that are not IIpmWindow. Otherwise it unsubscribes and clears the
        /// current window before raising IpmClosed and before showing a pending request, since
        /// ShowInternal assigns the new window.
        /// </summary>
        private void OnIpmClosed(object sender, IpmClosedEventArgs args)
        {
            var ipmWindow = sender as IIpmWindow;
            if (ipmWindow == null)
            {
                return;
            }
            ipmWindow.IpmClosed -= OnIpmClosed;
            this.ipmWindow = null;
            IpmClosed?.Invoke(this, args);
            if (queuedIpm != null)
            {
                // Notifications stay disabled across the hand-over because ShowInternal disables
                // them again for the next window.
                ShowInternal(queuedIpm.Ipm, queuedIpm.HtmlContent, queuedIpm.IpmId);
                queuedIpm = null;
            } else
            {
                htmlNotificationHandler.AllowShowingNotifications = true;
            }
        }
    }
}
