/*
 * Browser-hosted window that shows one notification's HTML. The HTML is held until the base window
 * asks for content, then rendered off-screen with NavigateToString and cleared. LoadContent(html)
 * swaps in new HTML on a window that is already open. Clicking a link in the message passes its
 * URI to the URI handler, closes the window and cancels the in-browser navigation; navigation to
 * about:blank is let through. Opening the window and closing it through a link are reported as
 * analytics events.
 */
using System;
using System.Windows.Forms;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ILauncherReadyInidicator = Dalrotia.OE.WinCore.ILauncherReadyInidicator; // the indicator WinCore's LauncherReadyInidicator implements (121 repeats the interface)
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    public class NotificationMessageWindow : BaseWebBrowserWindow
    {
        private const string AboutBlank = "about:blank";
        private string htmlContent;

        public NotificationMessageWindow(
            string html,
            IWindowHelper windowHelper,
            IUriHandler uriHandler,
            IHtmlDocumentReader htmlDocumentReader,
            ILauncherReadyInidicator launcherReadyInidicator,
            IScriptingCommandHandler scriptingCommandHandler)
            : base(
                launcherReadyInidicator,
                windowHelper,
                uriHandler,
                htmlDocumentReader,
                scriptingCommandHandler,
                new OneShotTimer(),
                BaseWebBrowserWindowAfterContentLoadBehaviour.ShowWindow)
        {
            htmlContent = html;
            WebBrowser.OnWebBrowserLoadCompleted += this.NotificationMessageWindow_LoadCompleted;
        }

        public void LoadContent(string html)
        {
            htmlContent = html;
            LoadContent();
        }

        protected override void LoadContent()
        {
            if (string.IsNullOrEmpty(htmlContent))
            {
                return;
            }

            // Display message notification is rendered only when the window is out of view
            MoveOffScreen();

            // Navigate to the HTML message in the browser
            WebBrowser.NavigateToString(htmlContent);
            // Cleared after use, so a later LoadContent call with no new HTML does nothing.
            htmlContent = null;
        }

        protected override void OnBeforeWindowShown()
        {
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Notification Window Opened", null);
        }

        protected override void Navigating(Uri uri, WebBrowserNavigatingEventArgs e)
        {
            // Ignore navigation to blank page for example when user closes the notification message.
            if (e.Url.AbsoluteUri == AboutBlank)
            {
                return;
            }

            UriHandler.Handle(uri);
            Close();
            // Cancelling keeps the browser on the message page instead of loading the link inside
            // the notification.
            e.Cancel = true;

            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Notification Window Closed",
                new System.Collections.Generic.Dictionary<string, object>
                {
                    { "URL", uri.AbsoluteUri }
                });
        }

        private void NotificationMessageWindow_LoadCompleted(object sender, EventArgs eventArgs)
        {
            // Once the page has loaded, the window is removed from the Alt+Tab list.
            this.WindowHelper.HideFromAltTab(this);
        }
    }
}
