/*
 * Hosts the launcher's HTML interface in an embedded browser window. On content load it either
 * navigates to a URI given at construction, or waits for an active user session, validates the
 * signatures of all UI files and opens the local htmlui index page; a validation failure shows an
 * error page instead. The browser stays hidden behind a spinning wheel until the scripting handler
 * raises UiLoaded. Show and Hide each record the Windows uptime, and for one system double-click
 * interval afterwards the opposite call is ignored, so rapid toggling cannot undo an open or close
 * at once. A user close only hides the window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Dalrotia.Acp.Common;
using Dalrotia.OE.Shared;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.Ui
{
    public class WebGuiHost : BaseWebBrowserWindow, ILauncherMainWindow
    {
        /// <summary>
        /// Serialized by ServiceStack into the AppOpen event's parameters under the DataMember
        /// names, giving an object with "version" and "defaultUI" keys.
        /// </summary>
        [DataContract(Name = "parameters")]
        internal class LaunhcerOpenAppEventParameters
        {
            [DataMember(Name = "version")]
            public string Version { get; set; }

            [DataMember(Name = "defaultUI")]
            public string DefaultUi { get; set; }
        }

        protected delegate void NavigateDelegate(Uri navigatedUri);

        private readonly ISignatureValidator rsaUiSignature;
        private readonly IOneShotTimer hasActiveUserTimer;
        private readonly Size windowSize;
        private readonly IJavaScriptDetector javaScriptDetector;
        private readonly IWebGuiHostScriptingCommandHandler scriptingCommandHandler;
        private readonly IAppEventsSender appEventsSender;

        private static readonly int DoubleClickTimeInMilliseconds = SystemInformation.DoubleClickTime;
        /// <summary>
        /// Starting exactly one double-click interval in the past makes IsOpening and IsClosing
        /// read false at construction: with a 500 ms interval and an uptime of 10000, the stamp is
        /// 9500, and a difference of 500 is not below 500.
        /// </summary>
        private long lastOpenTime = GetWindowsUpTimeInMiliseconds() - DoubleClickTimeInMilliseconds;
        private long lastCloseTime = GetWindowsUpTimeInMiliseconds() - DoubleClickTimeInMilliseconds;
        private Uri uriToNavigate;
        private int activeUserTimeoutRetryCount;

        public event EventHandler GuiOpened;
        public event EventHandler GuiClosed;

        public WebGuiHost(IUriHandler uriHandler, IWebGuiHostScriptingCommandHandler scriptingCommandHandler,
            ISignatureValidator rsaUiSignature, IJavaScriptDetector javaScriptDetector, IOneShotTimer hasActiveUserTimer,
            Size windowSize, Uri uriToLoad, IAppEventsSender appEventsSender) :
                base(new LauncherReadyInidicator(), uriHandler, new HtmlDocumentReader(), scriptingCommandHandler,
                     new OneShotTimer(), BaseWebBrowserWindowAfterContentLoadBehaviour.None, true, null)
        {
            // Used once by LoadContent and then cleared, so later loads go through the session and
            // signature checks.
            uriToNavigate = uriToLoad;

            this.appEventsSender = appEventsSender;
            this.windowSize = windowSize;
            // Kept hidden until the scripting handler reports UiLoaded, which reveals it through
            // HideSpinningWheel.
            WebBrowser.Visible = false;
            // Starts false; Show sets it to true.
            CanStealFocus = false;

            this.rsaUiSignature = rsaUiSignature;
            this.javaScriptDetector = javaScriptDetector;

            this.hasActiveUserTimer = hasActiveUserTimer;
            this.hasActiveUserTimer.Elapsed += HasActiveUserTimerElapsed;

            this.scriptingCommandHandler = scriptingCommandHandler;
            // UiLoading and UiLoaded switch between spinner and browser each time the HTML UI
            // starts or finishes loading.
            this.scriptingCommandHandler.UiLoaded += delegate { HideSpinningWheel(); };
            this.scriptingCommandHandler.UiLoading += delegate { DisplaySpinningWheel(); };

            Position = WindowPosition.Bottom;

            Deactivate += WebGuiHostDeactivate;

            // While this is true, WebGuiHostDeactivate does nothing unless ShowInTaskbar is
            // changed later.
            ShowInTaskbar = true;
        }

        public Uri LoadedUri
        {
            get { return WebBrowser.LoadedUri; }
        }

        public IUriHandler UriHandler
        {
            get { return base.UriHandler; }
        }

        private bool IsOpening
        {
            // Math.Abs makes the comparison symmetric; the property reads true for one
            // double-click interval after being set true, measured in Windows uptime milliseconds.
            get { return Math.Abs(GetWindowsUpTimeInMiliseconds() - lastOpenTime) < DoubleClickTimeInMilliseconds; }
            set { lastOpenTime = value ? GetWindowsUpTimeInMiliseconds() : 0;}
        }

        private bool IsClosing
        {
            get { return Math.Abs(GetWindowsUpTimeInMiliseconds() - lastCloseTime) < DoubleClickTimeInMilliseconds; }
            set { lastCloseTime = value ? GetWindowsUpTimeInMiliseconds() : 0; }
        }

        public void NavigateHome(bool checkUriIsLoaded)
        {
            // Resolves htmlui\index.html against the application base directory, with no spinner
            // and no bringing to the foreground.
            Navigate(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "htmlui\\index.html")), checkUriIsLoaded, false, false);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public void Navigate(Uri uri, bool checkUrlIsLoaded, bool showSpinningWheelDuringLoading, bool bringUiToForeground)
        {
            // When the StartsWith check of the loaded URI against the requested one matches, no
            // navigation happens; only the optional foregrounding still runs.
            if (checkUrlIsLoaded && WebBrowser.LoadedUri.StartsWith(uri))
            {
                if (bringUiToForeground)
                {
                    BringToForeground();
                }

                return;
            }
            // Subscriptions made by the previous page are cleared before the new page loads.
            scriptingCommandHandler.ClearSubscriptions();

            if (showSpinningWheelDuringLoading)
            {
                DisplaySpinningWheel();
            }

            // Navigation runs on the UI thread; any exception there is logged and swallowed, so
            // callers never see a navigation failure.
            UiThreadHelper.InvokeUiThread(delegate
            {
                try
                {
                    WebBrowser.Navigate(uri);
                }
                catch (Exception e)
                {
                    Logger.Value.Error(e, "Not possible to navigate to uri.");
                }
            });
        }

        public void Reload()
        {
            ValidatingAndNavigating(false);
        }

        private static long GetWindowsUpTimeInMiliseconds()
        {
            return (long) WindowsInfo.GetWindowsUpTime().TotalMilliseconds;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            Logger.Value.Debug(string.Format("WebGuiHost closing. Reason: {0}.", e.CloseReason));
            // A user close is cancelled and turned into Hide, keeping the form and its browser
            // alive for the next Show; any other close reason, such as Windows shutting down,
            // closes the form normally.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Logger.Value.Debug("just hiding window...");
                e.Cancel = true;
                Hide();
            }
            else
            {
                Logger.Value.Debug("base.OnFormClosing...");
                base.OnFormClosing(e);
            }
        }

        private void WebGuiHostDeactivate(object sender, EventArgs e)
        {
            // Only in non-taskbar mode: losing focus during an opening interval re-activates the
            // window, and otherwise the window hides.
            if (!ShowInTaskbar)
            {
                if (IsOpening)
                {
                    ActivateWindowAsync();
                }
                else
                {
                    Hide();
                }
            }
        }

        public void Hide()
        {
            // A Hide within one double-click interval of Show is dropped, and GuiClosed is not
            // raised.
            if (IsOpening)
            {
                return;
            }

            IsClosing = true;
            base.Hide();

            // When the default view is empty, connect or launcher (case-insensitive), the hidden
            // window is reset to the home page; the loaded check avoids reloading a page that is
            // already showing.
            if (string.IsNullOrEmpty(OeSharedSettings.DefaultView) ||
                OeSharedSettings.DefaultView.ToLower().Equals("connect") ||
                OeSharedSettings.DefaultView.ToLower().Equals("launcher"))
            {
                NavigateHome(true);
            }     

            GuiClosed.SafeInvoke(this, new EventArgs());
        }

        public void Show()
        {
            // Mirrors Hide: a Show shortly after a Hide is ignored, and no events are sent or
            // raised.
            if (IsClosing)
            {
                return;
            }

            IsOpening = true;
            CanStealFocus = true;

            base.Show();

            // Each Show that gets past the guard sends an AppOpen event and a deferred analytics
            // event recording whether JavaScript is enabled in the Internet Explorer zone
            // settings, then raises GuiOpened.
            appEventsSender.SendEvent(GetAppEvents());

            OeMixpanelEventTracker.Instance.TrackEventDeferredAsync("Launcher Opened", 500, new Dictionary<string, object>
            {
                { "Internet Explorer JavaScript Enabled", javaScriptDetector.GetInternetSettingsZonesJavascriptIsEnabled() }
            });

            GuiOpened.SafeInvoke(this, new EventArgs());
        }

        private AppEvents GetAppEvents()
        {
            return new AppEvents
            {
                EventType = "AppOpen",
                Name = "Main",
                Service = "Launcher",
                Parameters = new JsonObjectWrapper(JsonSerializer.SerializeToString(new LaunhcerOpenAppEventParameters { Version = OeProductInfo.Instance.CurrentVersion.ToString(), DefaultUi = OeSharedSettings.DefaultView }))
            };
        }

        private void BringToForeground()
        {
            ActivateWindow();
            SetFocusToBrowserControl();
        }

        protected override void LoadContent()
        {     
            // The constructor URI goes straight to Navigate, with the loaded check and
            // foregrounding, and skips the session wait and signature validation of the home path.
            if (uriToNavigate == null)
            {
                ValidatingAndNavigating(true);
            }
            else
            {
                Navigate(uriToNavigate, true, false, true);
                uriToNavigate = null;
            }
        }

        protected override void Navigating(Uri uri, WebBrowserNavigatingEventArgs e)
        {
            // URIs for which IsAoeProtocol or IsWebPage is true go to the URI handler with this
            // window and are cancelled in the browser, so they never load inside it; any other URI
            // loads normally.
            if (uri.IsAoeProtocol() || uri.IsWebPage())
            {
                UriHandler.Handle(uri, this);
                e.Cancel = true;
            }
        }

        protected override void SetWindowPlacement(WebBrowser webBrowser)
        {
            // The size comes from the constructor; the browser argument is not used.
            SetWindowPlacement(windowSize.Width, windowSize.Height);
            IsOffScreen = false;
        }

        private void HasActiveUserTimerElapsed(object sender, EventArgs eventArgs)
        {
            // Retries from the timer always pass true, whatever the original call asked for.
            ValidatingAndNavigating(true);
        }

        private void ValidatingAndNavigating(bool checkUriIsLoaded)
        {
            // Without an active session the load is retried each second. Trace: the first call
            // sees count 0, starts the timer and sets the count to 1; calls at counts 1 to 4 do
            // the same; the sixth call sees 5, logs, resets the count to 0 and stops. That gives
            // five retries after the first attempt.
            if (!SessionUtils.HasActiveUserSession())
            {
                if (activeUserTimeoutRetryCount == 5)
                {
                    Logger.Value.Warn(string.Format("Cancel loading the ui, because active session does not exist and retry count is reached. Retry: {0}", activeUserTimeoutRetryCount));
                    activeUserTimeoutRetryCount = 0;
                    return;
                }

                hasActiveUserTimer.Start(TimeSpan.FromSeconds(1));
                activeUserTimeoutRetryCount++;
                Logger.Value.Warn(string.Format("Postponed loading the ui, because active session does not exist. Retry: {0}", activeUserTimeoutRetryCount));
                return;
            }
            
            // Finding a session resets the count, so a later wait gets its own five retries.
            activeUserTimeoutRetryCount = 0;  
            try
            {
                // Every UI file is validated before home is loaded;
                // SignatureValidationFailedException or any other exception shows the error page
                // instead.
                rsaUiSignature.Validate(LauncherFiles.GetAbsolutePathOfAllUiFiles().ToList());
                NavigateHome(checkUriIsLoaded);
            }
            catch (SignatureValidationFailedException e)
            {
                Logger.Value.Error(e, "Ui signature validation failed for File " + e.FileName);
                ShowErrorHtml();
            }
            catch (Exception e)
            {
                Logger.Value.Error(e, "Opening HTML Ui failed due to exception: " + e.Message);
                ShowErrorHtml();
            }
        }

        private void HideSpinningWheel()
        {
            // Reveals the browser before turning off the spinner, then moves focus to the browser
            // on the UI thread.
            WebBrowser.Visible = true;
            ShowSpinningWheel = false;
            
            UiThreadHelper.InvokeUiThread(delegate { SetFocusToBrowserControl(); });
        }

        private void DisplaySpinningWheel()
        {
            // Repeated calls while the spinner is already up do nothing.
            if (ShowSpinningWheel)
            {
                return;
            }

            WebBrowser.Visible = false;
            ShowSpinningWheel = true;
        }
        
        private void ShowErrorHtml()
        {
            // The error page is loaded from a string, and the spinner is hidden here directly
            // rather than waiting for UiLoaded.
            WebBrowser.NavigateToString(ErrorHtmlMessageHelper.GetHtmlMessage());
            HideSpinningWheel();
        }
    }
}
