/*
 * Hosts web content in a browser window that can take focus, scroll, and pass page scripting to a
 * command handler. The base class drives the first load through LoadContent(), which moves the
 * window off screen before navigating. Later loads through LoadContent(Uri) reuse the same window
 * and show it once the document completes. Links in the aoe protocol go to the URI handler instead
 * of loading, and the handler's deploy-state subscription is dropped when the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using ILauncherReadyInidicator = Dalrotia.OE.WinCore.ILauncherReadyInidicator; // the indicator WinCore's LauncherReadyInidicator implements (121 repeats the interface)

namespace Dalrotia.OE.UiCore
{
    public class EmbeddedWebBrowserWindow : BaseWebBrowserWindow
    {
        /// <summary>
        /// Kept so OnClosing can unsubscribe it; the same instance is also handed to the base
        /// class.
        /// </summary>
        private readonly IEmbeddedWebBrowserScriptingCommandHandler scriptingCommandHandler;
        /// <summary>
        /// Replaced by each LoadContent(Uri) call, even when the new URI is relative and nothing
        /// gets loaded.
        /// </summary>
        private Uri uri;

        /// <summary>
        /// Each window gets its own OneShotTimer, and ShowWindow is passed as the behaviour after
        /// content loads.
        /// </summary>
        public EmbeddedWebBrowserWindow(Uri uri, IUriHandler uriHandler, IHtmlDocumentReader htmlDocumentReader,
            ILauncherReadyInidicator launcherReadyInidicator,
            IEmbeddedWebBrowserScriptingCommandHandler scriptingCommandHandler, ILauncherMainWindow launcherMainWindow) :
                base(launcherReadyInidicator
                    , uriHandler
                    , htmlDocumentReader
                    , scriptingCommandHandler
                    , new OneShotTimer()
                    , BaseWebBrowserWindowAfterContentLoadBehaviour.ShowWindow
                    , false
                    , launcherMainWindow)
        {
            this.uri = uri;
            this.scriptingCommandHandler = scriptingCommandHandler;
            this.CanStealFocus = true;
            this.TopMost = false;
            WebBrowser.ScrollBarsEnabled = true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The subscription is dropped before the base closing logic runs.
            scriptingCommandHandler.UnsubscribeForDeployStateChange();
            base.OnClosing(e);
        }

        protected override void LoadContent()
        {
            // Relative URIs are ignored without logging or navigating, so the window keeps its
            // current content.
            if (!uri.IsAbsoluteUri)
            {
                return;
            }
            // Only non-file URIs are written to the debug log.
            if (!uri.IsFile)
            {
                Logger.Value.Debug("Loading: " + uri.ToString());
            }
            // Unlike LoadContent(Uri), this path moves the window off screen first and does not
            // call Show itself.
            MoveOffScreen();
            WebBrowser.Navigate(uri);
        }

        public void LoadContent(Uri uri)
        {
            this.uri = uri;
            if (!this.uri.IsAbsoluteUri)
            {
                return;
            }
            if (!this.uri.IsFile)
            {
                Logger.Value.Debug("Loading: " + this.uri.ToString());
            }
            
            // The handler removes itself on the first completed load, so each call shows the
            // window once. It is attached before Navigate so the completion cannot be missed.
            this.WebBrowser.OnWebBrowserLoadCompleted += this.OnWebBrowserLoadCompleted;
            WebBrowser.Navigate(this.uri);
        }

        private void OnWebBrowserLoadCompleted(object sender, WebBrowserDocumentCompletedEventArgs webBrowserDocumentCompletedEventArgs)
        {
            this.WebBrowser.OnWebBrowserLoadCompleted -= this.OnWebBrowserLoadCompleted;
            Show();
            
            if (!uri.IsFile)
            {
                Logger.Value.Debug("Loaded: " + webBrowserDocumentCompletedEventArgs.Url);
            }
        }

        protected override void OnWindowShown()
        {
            ShowInTaskbar = true;
            ActivateWindow();
        }

        protected override void Navigating(Uri uri, WebBrowserNavigatingEventArgs e)
        {
            // Links in the aoe protocol are handed to the URI handler together with this window,
            // and the browser navigation is cancelled. Other URIs load normally.
            if (uri.IsAoeProtocol())
            {
                UriHandler.Handle(uri, this);
                e.Cancel = true;
            }
        }

        protected override void SetWindowPlacement(WebBrowser webBrowser)
        {
            // In full-screen position the window takes the main window's current width and height.
            // Other positions use the base placement.
            if (this.Position == WindowPosition.FullScreen)
            {
                SetWindowPlacement(this.LauncherMainWindow.Width, this.LauncherMainWindow.Height);
            }
            else
            {
                base.SetWindowPlacement(webBrowser);
            }
        }
    }
}
