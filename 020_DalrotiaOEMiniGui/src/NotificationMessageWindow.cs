/*
 * Shows one HTML notification in a browser window built on BaseWebBrowserWindow. HTML is stored
 * first and rendered either when the base class calls LoadContent or at once through the public
 * overload. Each stored string is rendered only once and then cleared. Any navigation other than
 * about:blank goes to the URI handler, closes the window, and is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    public class NotificationMessageWindow : BaseWebBrowserWindow
    {
        private const string AboutBlank = "about:blank";
        private string htmlContent;

        public NotificationMessageWindow(string html, IWindowHelper windowHelper, IUriHandler uriHandler, IHtmlDocumentReader htmlDocumentReader, ILauncherReadyInidicator launcherReadyInidicator, IScriptingCommandHandler scriptingCommandHandler)
            : base(launcherReadyInidicator, windowHelper, uriHandler, htmlDocumentReader, scriptingCommandHandler, new OneShotTimer(), BaseWebBrowserWindowAfterContentLoadBehaviour.DisplayWindow)
        {
            htmlContent = html;
            WebBrowser.OnWebBrowserLoadCompleted += NotificationMessageWindow_LoadCompleted;
        }

        public void LoadContent(string html)
        {
            htmlContent = html;
            LoadContent();
        }

        protected override void LoadContent()
        {
            if (String.IsNullOrEmpty(htmlContent))
            {
                return;
            }

            // MoveOffScreen runs before the new HTML is navigated to. Clearing htmlContent
            // afterwards means a later call with no new HTML returns early instead of loading the
            // same page again.
            MoveOffScreen();
            WebBrowser.NavigateToString(htmlContent);
            htmlContent = null;
        }

        protected override void OnBeforeWindowShown()
        {
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Notification Window Opened", null);
        }

        protected override void Navigating(Uri uri, WebBrowserNavigatingEventArgs e)
        {
            // about:blank navigation goes ahead untouched. Every other URL is passed to
            // UriHandler, and the window closes.
            if (e.Url.AbsoluteUri == AboutBlank)
            {
                return;
            }
            UriHandler.Handle(uri);
            Close();
            // Cancelling stops the browser from loading the target page itself once the URI
            // handler has taken it.
            e.Cancel = true;
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Notification Window Closed", new Dictionary<string, object> { { "URL", uri.AbsoluteUri } });
        }


        // hides the message window from the Alt+Tab list once the page has been loaded
        private void NotificationMessageWindow_LoadCompleted(object sender, EventArgs eventArgs)
        {
            WindowHelper.HideFromAltTab(this);
        }
    }
}
