/*
 * Hosts a WPF WebBrowser inside a user control and gets it ready for use. The constructor loads
 * empty content. Once that first load completes, the control installs a custom document UI handler
 * and a new-window hook, then reports the result through the initialization events. The browser's
 * navigation events are raised again as this control's public events, and requests to open a new
 * window go to subscribers instead. Navigate, NavigateToString and the scripting-object setter
 * pass straight through to the inner browser.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
	public partial class WebBrowserUserControl
	{
	    private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
	    private Guid webBrowserAppSid = new Guid("0002DF05-0000-0000-C000-000000000046");

	    public WebBrowserUserControl()
		{
			InitializeComponent();
			InitializeWebBrowser();
		}

	    public event EventHandler<NavigatingCancelEventArgs> OnWebBrowserNavigating;
        public event EventHandler<NavigationEventArgs> OnWebBrowserNavigated;
        public event EventHandler<NavigationEventArgs> OnWebBrowserLoadCompleted;
	    public event EventHandler<EventArgs> OnInitializationFailure;
	    public event EventHandler<EventArgs> OnInitializationFinished;
        public event EventHandler<NewWebBrowserWindowEventArgs> OnWebBrowserNewWindow;

		private void InitializeWebBrowser()
		{
            // Subscribe before loading so the completion of the initial empty load cannot be
            // missed.
            WebBrowser.LoadCompleted += LoadCompleted;
		    LoadEmptyContent();
		}

        private void LoadCompleted(object sender, NavigationEventArgs e)
        {
            var wpfWebBrowser = sender as WebBrowser;
            if (wpfWebBrowser == null)
            {
                OnInitializationFailure.SafeInvoke(this, new EventArgs());
                return;
            }

            // Unsubscribing here means the COM setup runs only once, for the initial empty load,
            // and not again on every later navigation.
            wpfWebBrowser.LoadCompleted -= LoadCompleted;
            // Without a document there is no OLE object to attach the UI handler to, so setup is
            // reported as failed.
            if (wpfWebBrowser.Document == null)
            {
                OnInitializationFailure.SafeInvoke(this, new EventArgs());
                return;
            }

            try
            {
                SetDocumentHostUiHandler(wpfWebBrowser);
                AttachToNewWindowEvent(wpfWebBrowser);
            }
            catch (Exception comComponentException)
            {
                logger.Value.Warn("Not able to initialize Com-Components for Webbrowser control. {0}", comComponentException.Message);
                // The exception is passed along in ErrorEventArgs so subscribers can see why setup
                // failed.
                OnInitializationFailure.SafeInvoke(this, new ErrorEventArgs(comComponentException));
            }
            OnInitializationFinished.SafeInvoke(this, new EventArgs());
        }

        private void WebBrowserNewWindow(string url, int flags, string targetframename, ref object postdata, string headers, ref bool processed)
        {
            // Marking the request as processed tells the browser it has been handled, so the
            // browser opens no window of its own.
            processed = true;
            // trigger an event to verify within the consuming application, if the new window event should be forwarded to the default browser
            OnWebBrowserNewWindow.SafeInvoke(WebBrowser, new NewWebBrowserWindowEventArgs(url));
        }

		private void SetDocumentHostUiHandler(WebBrowser wpfWebBrowser)
		{
			// Returns quietly if the document is not an OLE object or has no client site. The cast
			// to IDocHostUIHandler throws if the site does not implement it, and LoadCompleted
			// catches and reports that.
			var oleObject = wpfWebBrowser.Document as Mshtml.Interop.IOleObject;
			if (oleObject == null) return;

			Mshtml.Interop.IOleClientSite docClientSite = null;
			oleObject.GetClientSite(ref docClientSite);
			if (docClientSite == null) return;

			// Wraps the site's existing handler, with the context menu disabled and DPI awareness
			// on.
			var browserDocumentHandler = new DocHostUIHandler((Mshtml.Interop.IDocHostUIHandler)docClientSite){ContextMenuEnabled = false, DpiAware = true};
		    var document = (Mshtml.Interop.ICustomDoc)wpfWebBrowser.Document;

			document.SetUIHandler(browserDocumentHandler);
		}

        /// <summary>
        /// Load empty content into the WPF webrowser ActiveX control
        /// </summary>
        private void LoadEmptyContent()
        {
            WebBrowser.NavigateToString("about: blank");
        }

	    public void NavigateToString(string text)
	    {
            WebBrowser.NavigateToString(text); 
        }

	    public void Navigate(Uri uri)
	    {
	        WebBrowser.Navigate(uri);
	    }

	    /// <summary>
	    /// Write-only: it sets the object that page script can reach through the inner browser.
	    /// </summary>
	    public ScriptingCommandHandler WebBrowserObjectForScripting
	    {
            set
	        {
                WebBrowser.ObjectForScripting = value;
            }
	    }

		private void OnLoadCompleted(object sender, NavigationEventArgs e)
		{
            // These forwarders raise the public events again, keeping the browser's original
            // sender and arguments.
            OnWebBrowserLoadCompleted.SafeInvoke(sender, e);
		}

		private void Navigating(object sender, NavigatingCancelEventArgs e)
		{
            OnWebBrowserNavigating.SafeInvoke(sender, e);
		}

		private void Navigated(object sender, NavigationEventArgs e)
		{
            OnWebBrowserNavigated.SafeInvoke(sender, e);
        }
	}
}
