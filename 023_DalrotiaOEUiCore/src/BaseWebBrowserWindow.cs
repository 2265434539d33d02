// The UI core's web-window base (the first commit lacks it), a borderless WinForms window holding
// a WebBrowser; its members are those the web windows (EmbeddedWebBrowserWindow, HtmlNotificationWindow, IpmWindow,
// NotificationMessageWindow, 106's WebGuiHost) and their handlers call.
using System;
using System.Drawing;
using System.Windows.Forms;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ILauncherReadyInidicator = Dalrotia.OE.WinCore.ILauncherReadyInidicator;

namespace Dalrotia.OE.UiCore
{
    /// <summary>The browser control of a web window: it remembers the loaded address and reports each completed load.</summary>
    public class WebBrowserControl : WebBrowser
    {
        /// <summary>
        /// Raised for every completed document before the base class raises DocumentCompleted, so
        /// its handlers run ahead of the window's own DocumentCompleted handler.
        /// </summary>
        public event EventHandler<WebBrowserDocumentCompletedEventArgs> OnWebBrowserLoadCompleted;

        /// <summary>The address of the last completed load (about:blank before any).</summary>
        public Uri LoadedUri { get; private set; } = new Uri("about:blank");

        /// <summary>
        /// Setting DocumentText starts an asynchronous load; the page is ready only when the
        /// completion event arrives, not when this returns.
        /// </summary>
        public void NavigateToString(string html)
        {
            DocumentText = html;
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            // A completion without an address keeps the previous one, so LoadedUri is never null.
            LoadedUri = e.Url ?? LoadedUri;
            OnWebBrowserLoadCompleted?.Invoke(this, e);
            base.OnDocumentCompleted(e);
        }
    }

    /// <summary>
    /// A window that loads its content off screen and, by its after-load behaviour, shows itself once the page has completed:
    /// sized to the page and placed at its position, for a display duration (zero: until closed). Links go to Navigating.
    /// </summary>
    public abstract class BaseWebBrowserWindow : Form, ILauncherWindow
    {
        /// <summary>
        /// Gap in pixels kept between the window and the edge it is placed against, handed to
        /// WindowHelper.MoveToPosition.
        /// </summary>
        private const int Margin = 10;
        /// <summary>
        /// Lazy, so the logger is created on first use rather than when the type is loaded.
        /// </summary>
        protected static readonly System.Lazy<ILogger> Logger = new System.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly ILauncherReadyInidicator launcherReadyInidicator;
        private readonly IHtmlDocumentReader htmlDocumentReader;
        private readonly IOneShotTimer displayTimer;
        private readonly BaseWebBrowserWindowAfterContentLoadBehaviour afterContentLoadBehaviour;
        private TimeSpan displayDuration;
        /// <summary>
        /// Set by the first LoadContent call, made by Show or OnLoad, whichever comes first, so the
        /// content is never loaded twice.
        /// </summary>
        private bool contentLoadStarted;
        private bool showSpinningWheel;

        /// <summary>
        /// Uses a new WindowHelper. For a main window, LauncherMainWindow is this window cast to
        /// ILauncherMainWindow, which is null if the subclass does not implement that interface.
        /// </summary>
        protected BaseWebBrowserWindow(ILauncherReadyInidicator launcherReadyInidicator, IUriHandler uriHandler, IHtmlDocumentReader htmlDocumentReader,
            IScriptingCommandHandler scriptingCommandHandler, IOneShotTimer displayTimer, BaseWebBrowserWindowAfterContentLoadBehaviour afterContentLoadBehaviour,
            bool isMainWindow, ILauncherMainWindow launcherMainWindow)
            : this(launcherReadyInidicator, new WindowHelper(), uriHandler, htmlDocumentReader, scriptingCommandHandler, displayTimer, afterContentLoadBehaviour)
        {
            // The main window is its own main window.
            LauncherMainWindow = isMainWindow ? this as ILauncherMainWindow : launcherMainWindow;
        }

        protected BaseWebBrowserWindow(ILauncherReadyInidicator launcherReadyInidicator, IWindowHelper windowHelper, IUriHandler uriHandler,
            IHtmlDocumentReader htmlDocumentReader, IScriptingCommandHandler scriptingCommandHandler, IOneShotTimer displayTimer,
            BaseWebBrowserWindowAfterContentLoadBehaviour afterContentLoadBehaviour)
        {
            this.launcherReadyInidicator = launcherReadyInidicator;
            this.htmlDocumentReader = htmlDocumentReader;
            this.displayTimer = displayTimer;
            this.afterContentLoadBehaviour = afterContentLoadBehaviour;
            WindowHelper = windowHelper;
            UriHandler = uriHandler;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            CanStealFocus = true;
            Position = WindowPosition.Current;

            // Scroll bars and the browser's context menu are turned off, and the control fills the
            // window, so the page size decides the window size.
            WebBrowser = new WebBrowserControl { Dock = DockStyle.Fill, ScrollBarsEnabled = false, IsWebBrowserContextMenuEnabled = false };
            // The scripting object is attached before any content loads, so page scripts can reach
            // it from the first load.
            WebBrowser.ObjectForScripting = scriptingCommandHandler;
            WebBrowser.Navigating += (sender, e) => Navigating(e.Url, e);
            WebBrowser.DocumentCompleted += WebBrowserDocumentCompleted;
            Controls.Add(WebBrowser);
            // The handler gets the window only after the browser is in place, so it can use
            // WebBrowser right away.
            scriptingCommandHandler.Initalize(this);
            // The timer may fire off the UI thread; InvokeOnWindow posts Close to the window's
            // thread when a handle exists.
            displayTimer.Elapsed += (sender, e) => InvokeOnWindow(Close);
        }

        public WebBrowserControl WebBrowser { get; }

        protected IUriHandler UriHandler { get; }

        protected IWindowHelper WindowHelper { get; }

        protected ILauncherMainWindow LauncherMainWindow { get; private set; }

        /// <summary>False: the window is shown without taking the focus.</summary>
        public bool CanStealFocus { get; set; }

        public WindowPosition Position { get; set; }

        protected bool IsOffScreen { get; set; }

        /// <summary>The wait cursor while the page loads.</summary>
        protected bool ShowSpinningWheel
        {
            get { return showSpinningWheel; }
            // The field is set at once; the cursor change goes through InvokeOnWindow, so a call
            // from another thread posts it to the window's thread.
            set { showSpinningWheel = value; InvokeOnWindow(() => Cursor = value ? Cursors.WaitCursor : Cursors.Default); }
        }

        public bool IsVisible => Visible;

        public bool IsMinimized => WindowState == FormWindowState.Minimized;

        /// <summary>
        /// WinForms reads this when the window is shown, so changing CanStealFocus affects only
        /// later shows.
        /// </summary>
        protected override bool ShowWithoutActivation => !CanStealFocus;

        /// <summary>Starts loading the window's content.</summary>
        protected abstract void LoadContent();

        /// <summary>A navigation of the browser; setting e.Cancel keeps the page.</summary>
        protected abstract void Navigating(Uri uri, WebBrowserNavigatingEventArgs e);

        protected virtual void OnBeforeWindowShown()
        {
        }

        protected virtual void OnWindowShown()
        {
        }

        /// <summary>Loads the content and shows the window at the position once it has loaded, for the duration (zero: until closed).</summary>
        public void Show(TimeSpan duration, WindowPosition windowPosition)
        {
            // Duration and position are stored first because, while loading is still under way,
            // the completion handler uses them. If loading has started but the window is hidden or
            // off screen, nothing more happens here; a visible, on-screen window is placed again
            // and its timer restarted.
            displayDuration = duration;
            Position = windowPosition;
            if (!contentLoadStarted)
            {
                contentLoadStarted = true;
                LoadContent();
            }
            else if (Visible && !IsOffScreen)
            {
                ShowLoadedWindow();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Covers a window shown through plain Form.Show, including the one in MoveOffScreen,
            // without Show(duration, position) having been called first.
            if (!contentLoadStarted)
            {
                contentLoadStarted = true;
                LoadContent();
            }
        }

        public void SetMainWindow(ILauncherMainWindow launcherMainWindow)
        {
            LauncherMainWindow = launcherMainWindow;
        }

        public void SetWindowPlacement(int width, int height)
        {
            Size = new Size(width, height);
        }

        /// <summary>Sizes the window to the page (the reader falls back to the current size) and moves it to its position.</summary>
        protected virtual void SetWindowPlacement(WebBrowser webBrowser)
        {
            // Document is null until a page exists; the reader then gets null and, per the
            // summary, falls back to the current Width and Height.
            var document = webBrowser.Document?.DomDocument as mshtml.IHTMLDocument2;
            int width = (int)htmlDocumentReader.GetWidth(document, Width);
            int height = (int)htmlDocumentReader.GetHeight(document, Height);
            switch (Position)
            {
                // Full screen takes the working area of the screen the window is on and ignores
                // the page size.
                case WindowPosition.FullScreen:
                    Bounds = Screen.FromControl(this).WorkingArea;
                    break;
                // Placed like SystrayIconArea; no animation is done here.
                case WindowPosition.NotificationAreaWithAnimation:
                    WindowHelper.MoveToPosition(this, Margin, WindowPosition.SystrayIconArea, width, height);
                    break;
                default:
                    WindowHelper.MoveToPosition(this, Margin, Position, width, height);
                    break;
            }
        }

        protected void MoveOffScreen()
        {
            IsOffScreen = true;
            // IsOffScreen marks this state: Show does not re-show the window while it is set, and
            // ShowLoadedWindow clears it when it places the window.
            Location = new Point(-32000, -32000);
            if (!Visible)
            {
                // base.Show is the plain Form show, which creates the handle and lets the browser
                // load without the timed Show.
                base.Show();
            }
        }

        public void HideFromAltTab()
        {
            WindowHelper.HideFromAltTab(this);
        }

        protected void ActivateWindow()
        {
            // A minimized window is restored first, so that activating it brings up a visible
            // window.
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }

            Activate();
            BringToFront();
        }

        protected void ActivateWindowAsync()
        {
            // When a handle exists the call is always queued with BeginInvoke, even on the UI
            // thread, so activation happens after the current message is handled.
            InvokeOnWindow(ActivateWindow, true);
        }

        protected void SetFocusToBrowserControl()
        {
            WebBrowser.Focus();
        }

        public void Minimize()
        {
            WindowState = FormWindowState.Minimized;
        }

        public void Restore()
        {
            WindowState = FormWindowState.Normal;
            // Plain Form show: no reload, no placement and no display timer.
            base.Show();
            ActivateWindow();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stopped so a pending elapse can't post Close to a closed window.
            displayTimer.Stop();
            base.OnFormClosed(e);
        }

        private void WebBrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Runs on every completed document, which WebBrowser also raises for frames, so the
            // window may be placed and its timer restarted more than once per page. Any other
            // behaviour value leaves the window as it is.
            if (afterContentLoadBehaviour == BaseWebBrowserWindowAfterContentLoadBehaviour.ShowWindow)
            {
                ShowLoadedWindow();
            }
            else if (afterContentLoadBehaviour == BaseWebBrowserWindowAfterContentLoadBehaviour.HideWindow)
            {
                Hide();
            }
        }

        private void ShowLoadedWindow()
        {
            // The hook runs before placement, so a subclass can still change Position or content
            // that affects the size.
            OnBeforeWindowShown();
            // Placement happens before the window becomes visible, so it appears at its final
            // spot.
            SetWindowPlacement(WebBrowser);
            IsOffScreen = false;
            if (!Visible)
            {
                base.Show();
            }

            // The ready signal is given only once the window has been shown.
            launcherReadyInidicator.SetReady();
            OnWindowShown();
            // Stopping first makes every show restart the countdown from the full duration. A
            // duration of zero or less starts no timer, and the window stays until closed.
            displayTimer.Stop();
            if (displayDuration > TimeSpan.Zero)
            {
                displayTimer.Start(displayDuration);
            }
        }

        private void InvokeOnWindow(Action action, bool async = false)
        {
            // Without a handle, or for a synchronous call on the window's thread, the action runs
            // at once. With a handle, an async call or a call from another thread is queued by
            // BeginInvoke, which returns without waiting. A disposed window drops the action.
            if (!IsHandleCreated || !InvokeRequired)
            {
                if (!async || !IsHandleCreated)
                {
                    action();
                    return;
                }
            }

            if (!IsDisposed)
            {
                BeginInvoke(action);
            }
        }
    }
}
