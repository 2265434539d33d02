/*
 * Shows one HTML string in a topmost browser window that does not steal focus, and closes the
 * window when a link in it is followed. The markup is kept in a field and consumed by LoadContent,
 * which moves the window off screen, navigates to the string and clears the field, so each string
 * loads once. The base class is told to show the window after content loads; once loading
 * completes the window is also hidden from Alt+Tab. Navigating passes each followed link to the
 * URI handler, then closes the window and records a tracking event unless the link is a resize
 * command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Interop;
using Dalrotia.Mixpanel;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ILauncherReadyInidicator = Dalrotia.OE.WinCore.ILauncherReadyInidicator; // the indicator WinCore's LauncherReadyInidicator implements (121 repeats the interface)
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.OE.WinCore.Extensions;

namespace Dalrotia.OE.UiCore {
    public class HtmlNotificationWindow : BaseWebBrowserWindow {
        protected const string AboutBlank = "about:blank";
        private string htmlContent;
        private readonly string trackingId;
        // ReSharper disable once TooManyDependencies
        public HtmlNotificationWindow( string html, string trackingId, IUriHandler uriHandler, IHtmlDocumentReader htmlDocumentReader, ILauncherReadyInidicator launcherReadyInidicator, IScriptingCommandHandler scriptingCommandHandler, ILauncherMainWindow launcherMainWindow )
            : base( launcherReadyInidicator, uriHandler, htmlDocumentReader, scriptingCommandHandler, new OneShotTimer(), BaseWebBrowserWindowAfterContentLoadBehaviour.ShowWindow, false, launcherMainWindow ) {
            this.CanStealFocus = false;
            this.TopMost = true;
            this.htmlContent = html;
            this.trackingId = trackingId;
            // Runs after every load, including loads started through the public LoadContent
            // overload.
            this.WebBrowser.OnWebBrowserLoadCompleted += this.NotificationMessageWindow_LoadCompleted;
        }

        /// <summary>
        /// Replaces the pending markup, so a window that has already loaded can show new content.
        /// </summary>
        public void LoadContent( string html ) {
            this.htmlContent = html;
            this.LoadContent();
        }

        protected override void LoadContent() {
            if ( string.IsNullOrEmpty( this.htmlContent ) ) {
                return;
            }

            // The window sits off screen while the browser renders the string.
            this.MoveOffScreen();
            this.WebBrowser.NavigateToString( this.htmlContent );
            this.htmlContent = null;
        }

        protected override void OnBeforeWindowShown() {
            // The NotificationId property is sent only when a tracking id exists; otherwise no
            // property dictionary is passed.
            OeMixpanelEventTracker.Instance.TrackEventAsync( "Launcher Notification Window Opened", this.trackingId == null ? null : new Dictionary<string, object> { { "NotificationId", this.trackingId } } );
        }

        protected override void Navigating( Uri uri, WebBrowserNavigatingEventArgs e ) {

            // Returns before the handler runs, so navigating to about:blank neither triggers any
            // action nor closes the window.
            if ( e.Url.AbsoluteUri == AboutBlank ) {
                return;
            }

            // Every other URI is handled before the close decision, so resize commands are acted
            // on too.
            this.UriHandler.Handle( uri, this );

            // Resize command should not close the window
            if ( uri.IsAoeProtocol() && uri.Host.StartsWith( AoeCommand.Resize.ToString(), true, CultureInfo.InvariantCulture ) ) {
                return;
            }

            // The navigation is cancelled so the clicked link never loads inside the notification
            // itself.
            this.Close();
            e.Cancel = true;
            var trackingParameters = new Dictionary<string, object> { { "URL", uri.AbsoluteUri } };

            if ( trackingId != null ) {
                trackingParameters.Add( "NotificationId", trackingId );
            }
            
            OeMixpanelEventTracker.Instance.TrackEventAsync( "Launcher Notification Window Closed", trackingParameters);
        }

        private void NotificationMessageWindow_LoadCompleted( object sender, EventArgs eventArgs ) {
            this.HideFromAltTab();
        }
    }
}
