/*
 * Shows HTML notifications one at a time in a single reusable window, holding the rest in a queue
 * driven by one shared one-shot timer. ShowHtmlNotification decides for each request whether to
 * drop it, queue it, delay it or pass it to the notification invoker, which calls back into
 * ShowHtmlNotificationWindow to create or reuse the window. When the timer elapses,
 * HandleNotificationQueue takes the front item and feeds it back into ShowHtmlNotification, so
 * queued items drain one per cycle. The priority of the visible notification is tracked so that
 * "max" notifications are not replaced or hidden by lower ones; it is cleared when the window
 * hides and is disposed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;


namespace Dalrotia.OE.UiCore
{
    public class HtmlNotificationHandler : IDisposable, IHtmlNotificationHandler
    {
        private readonly ILauncherMainWindow launcherMainWindow;
        private readonly IUriHandler uriHandler;
        private readonly INotificationInvoker notificationInvoker;
        private readonly ISpotlightDetector spotlightDetector;
        /// <summary>
        /// One timer serves both display delays and retry spacing. While it runs,
        /// ShowHtmlNotification queues every incoming notification instead of showing it.
        /// </summary>
        private readonly IOneShotTimer htmlNotificationQueueExecutionTimer;
        private readonly TimeSpan fullScreenRetryPeriode;
        private readonly TimeSpan defaultRetryTimePeriode;
        private bool disposed;
        private HtmlNotificationWindow htmlNotificationWindow;
        private bool allowShowingNotifications = true;
        /// <summary>
        /// Compared in lower case against "max" to decide whether the visible window may be
        /// replaced or hidden. It is null while no notification window exists.
        /// </summary>
        private string displayPriorityOfCurrentNotification;

        /// <summary>
        /// Pending notifications normally go to the back, but delayed or retried ones are put back
        /// at the front so they run next.
        /// </summary>
        internal readonly LinkedListQueue<HtmlNotificationParameter> HtmlNotificationQueue = new LinkedListQueue<HtmlNotificationParameter>();
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public HtmlNotificationHandler(ILauncherMainWindow launcherMainWindow, IUriHandler uriHandler,
            IOneShotTimer htmlNotificationQueueExecutionTimer, INotificationInvoker notificationInvoker, ISpotlightDetector spotlightDetector)
        {
            this.launcherMainWindow = launcherMainWindow;
            this.uriHandler = uriHandler;
            this.notificationInvoker = notificationInvoker;
            this.spotlightDetector = spotlightDetector;
            this.htmlNotificationQueueExecutionTimer = htmlNotificationQueueExecutionTimer;
            // Each elapse processes at most one queued item. Further items are paced by the timer
            // that is restarted at the end of ShowHtmlNotification.
            this.htmlNotificationQueueExecutionTimer.Elapsed += (s, e) => { HandleNotificationQueue(); };
            defaultRetryTimePeriode = TimeSpan.FromMilliseconds(6000);

            int retryTimePeriodeInMinutes;

            // The setting is read in minutes. A value that does not parse as an integer, such as
            // an empty one, falls back to 30 minutes.
            if (!int.TryParse(OeSharedSettings.FullScreenModeRetryPeriode, out retryTimePeriodeInMinutes))
            {
                retryTimePeriodeInMinutes = 30;
            }

            this.fullScreenRetryPeriode = TimeSpan.FromMinutes(retryTimePeriodeInMinutes);
        }


        public bool AllowShowingNotifications
        {
            get { return allowShowingNotifications; }
            set
            {
                // Turning showing back on immediately tries the front of the queue rather than
                // waiting for the timer.
                allowShowingNotifications = value;
                if (allowShowingNotifications)
                {
                    HandleNotificationQueue();
                }
            }
        }

        public void HideHtmlNotifications(bool hideAll)
        {
            if (htmlNotificationWindow == null)
                return;

            // A "max" notification stays visible unless hideAll is set. Hiding raises
            // VisibleChanged, which disposes the window and clears the stored priority.
            if ((CanCurrentWindowBeClosed() || hideAll) && htmlNotificationWindow.IsVisible)
            {
                htmlNotificationWindow.Hide();
            }
        }

        private void HandleNotificationQueue()
        {
            if (HtmlNotificationQueue.Any())
            {
                // The item is removed before it is shown; ShowHtmlNotification may put it back at
                // the front or the back of the queue.
                ShowHtmlNotification(HtmlNotificationQueue.DequeueFirst());
            }
        }

        public void ShowHtmlNotification(HtmlNotificationParameter htmlNotificationParameter)
        {
            // Requests that arrive while the spotlight detector reports active are discarded, not
            // queued.
            if (htmlNotificationParameter == null || spotlightDetector.IsActive())
            {
                logger.Value.Debug("Not possible to ShowHtmlNotification because Spotlight is active or no parameter received.");
                return;
            }

            // Keeps arrival order while another cycle is pending or showing is switched off.
            if (htmlNotificationQueueExecutionTimer.IsRunning || !AllowShowingNotifications)
            {
                HtmlNotificationQueue.EnqueueLast(htmlNotificationParameter);
                return;
            }

            // The delay is consumed once. For example, a 5 s delay starts the timer for 5 s, is
            // reset to zero, and the item goes to the front, so when HandleNotificationQueue
            // re-enters here the item passes straight through.
            if (htmlNotificationParameter.DisplayDelay > TimeSpan.Zero)
            {
                htmlNotificationQueueExecutionTimer.Start(htmlNotificationParameter.DisplayDelay);
                htmlNotificationParameter.DisplayDelay = TimeSpan.Zero;
                HtmlNotificationQueue.EnqueueFirst(htmlNotificationParameter);
                return;
            }

            // Only non-"max" notifications are held back when a full-screen window is active or
            // the launcher main window is visible.
            if (!IsAllowedToCloseWindow(htmlNotificationParameter.DisplayPriority))
            {
                //check if the full screen mode is on or the main window is visible
                if (notificationInvoker.IsActiveWindowFullScreen() ||
                    UiThreadHelper.InvokeUiThreadSynchronusly(new Func<bool>(() => launcherMainWindow.IsVisible)))
                {
                    //special condition for center notification - they must be always displayed
                    if (string.Equals(htmlNotificationParameter.Display, "center"))
                    {
                        // Center notifications are retried after fullScreenRetryPeriode (30
                        // minutes by default) instead of being dropped. The match on Display is
                        // case-sensitive.
                        HtmlNotificationQueue.EnqueueFirst(htmlNotificationParameter);
                        htmlNotificationQueueExecutionTimer.Start(fullScreenRetryPeriode);
                        return;
                    }

                    // Any other non-"max" notification is dropped in this situation.
                    return;
                }
            }

            // ShowHtmlNotificationWindow is passed as the callback that creates or updates the
            // window.
            notificationInvoker.ShowHtmlNotificationOnUiThread(htmlNotificationParameter, ShowHtmlNotificationWindow);

            // While items are still waiting, the next one is tried after 6 seconds, unless the
            // window's load-completion handler advances the queue first.
            if (HtmlNotificationQueue.Any())
            {
                htmlNotificationQueueExecutionTimer.Start(defaultRetryTimePeriode);
            }
        }

        private HtmlNotificationWindow CreateHtmlNotificationWindow(string html, string trackingId)
        {
            htmlNotificationWindow = new HtmlNotificationWindow(html, trackingId, uriHandler, new HtmlDocumentReader(),
                new LauncherReadyInidicator(), new ScriptingCommandHandler(uriHandler, new RegistryAccess()), launcherMainWindow);

            htmlNotificationWindow.VisibleChanged += HtmlNotificationWindowIsVisibleChanged;
            htmlNotificationWindow.WebBrowser.OnWebBrowserLoadCompleted += HtmlNotificationWindowLoaded;
            return htmlNotificationWindow;
        }

        private bool IsAllowedToCloseWindow(string priority)
        {
            // True only for "max" in any letter case. A null priority gives false, so it counts as
            // a normal notification.
            return string.Compare(priority?.ToLower(), "max", StringComparison.Ordinal) == 0;
        }

        private bool CanCurrentWindowBeClosed()
        {
            // The inverse test, applied to the visible notification's priority; true when nothing
            // is shown (null).
            return string.Compare(displayPriorityOfCurrentNotification?.ToLower(), "max", StringComparison.Ordinal) != 0;
        }

        private void ShowHtmlNotificationWindow(HtmlNotificationParameter htmlNotificationParameter)
        {
            WindowPosition htmlNotificationWindowPosition = GetWindowPosition(htmlNotificationParameter.Display);
            try
            {
                //do not show notification for min priority notification if OEUI is opened
                if (launcherMainWindow.IsVisible && !IsAllowedToCloseWindow(htmlNotificationParameter.DisplayPriority))
                {
                    // Rechecked when the callback runs. A non-"max" notification is skipped here
                    // silently and is not requeued.
                    return;
                }

                // With no visible window, a fresh window is created and stored in the field; the
                // previous instance is normally disposed by the VisibleChanged handler once it
                // hides.
                if (!IsNotificationWindowVisible())
                {
                    CreateHtmlNotificationWindow(htmlNotificationParameter.HtmlContent, htmlNotificationParameter.TrackingId).Show
                    (htmlNotificationParameter.DisplayDuration, htmlNotificationWindowPosition);
                    displayPriorityOfCurrentNotification = htmlNotificationParameter.DisplayPriority;
                }
                else
                {
                    // A visible window only takes new content when its current notification is
                    // "max"; otherwise the new notification is discarded.
                    if (IsAllowedToCloseWindow(displayPriorityOfCurrentNotification))
                    {
                        htmlNotificationWindow.LoadContent(htmlNotificationParameter.HtmlContent);
                        htmlNotificationWindow.Show(htmlNotificationParameter.DisplayDuration, htmlNotificationWindowPosition);
                        displayPriorityOfCurrentNotification = htmlNotificationParameter.DisplayPriority;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Value.Error(ex, "Error while showing the HTML notification window.");
            }
        }

        private WindowPosition GetWindowPosition(string display)
        {
            // Exact, case-sensitive match. Anything other than "center", including null, slides in
            // at the notification area.
            switch (display)
            {
                case "center":
                    return WindowPosition.Center;
                default:
                    return WindowPosition.NotificationAreaWithAnimation;
            }
        }

        private bool IsNotificationWindowVisible()
        {
            // False when no window exists.
            return htmlNotificationWindow?.IsVisible ?? false;
        }

        private void HtmlNotificationWindowIsVisibleChanged(object sender, EventArgs eventArgs)
        {
            // When the window hides, the stored priority is cleared and the window is disposed and
            // released, so the next notification builds a new one.
            if (!htmlNotificationWindow.IsVisible)
            {
                displayPriorityOfCurrentNotification = null;
                if (htmlNotificationWindow != null)
                {
                    htmlNotificationWindow.Dispose();
                    htmlNotificationWindow = null;
                }
            }
        }

        private void HtmlNotificationWindowLoaded(object sender, WebBrowserDocumentCompletedEventArgs webBrowserDocumentCompletedEventArgs)
        {
            //stop the retry timer when the webbrowser has loaded so the windows.show can be done
            if (htmlNotificationQueueExecutionTimer.IsRunning)
            {
                // Load completion ends a pending delay or retry early and moves straight to the
                // next queued item.
                htmlNotificationQueueExecutionTimer.Stop();
                HandleNotificationQueue();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Releases the window and the timer only on the first explicit Dispose; the timer's
            // Elapsed subscription goes with it.
            if (!disposed)
            {
                if (disposing)
                {
                    if (htmlNotificationWindow != null)
                        htmlNotificationWindow.Dispose();

                    if (this.htmlNotificationQueueExecutionTimer != null)
                        this.htmlNotificationQueueExecutionTimer.Dispose();
                }
            }
            disposed = true;
        }
    }
}
