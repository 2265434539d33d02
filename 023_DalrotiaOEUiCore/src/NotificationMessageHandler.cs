/*
 * Queues HTML notifications and shows them one at a time in a single notification window on the UI
 * thread. ShowServiceStatusMessage turns a service status change into HTML through the factory and
 * tracks the last status per service identifier. It passes the HTML to ShowHtmlMessage, which
 * enqueues it and runs the queue head unless the one-shot timer is pending. ExecuteCurrentMessage
 * peeks at the head and either defers it, drops it, or shows and dequeues it. The timer's Elapsed
 * event and the window's load-completed event call it again to work through the rest. The window
 * is created on demand and disposed once hidden.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using static Dalrotia.OE.WinCore.Interface.ServiceModel;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    public class NotificationMessageHandler : IDisposable
    {
        private readonly ILauncherMainWindow launcherMainWindow;
        private readonly IUriHandler uriHandler;
        /// <summary>
        /// Last handled status per service identifier. An identifier seen for the first time is
        /// recorded as Installed on its first lookup.
        /// </summary>
        private readonly Dictionary<string, Status> lastServiceStatusDictionary;
        private readonly IServiceStatusHtmlMessageFactory serviceStatusHtmlMessageFactory;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Paces the queue. While it runs, new messages are only enqueued and wait. When it
        /// elapses, the head of the queue is processed again.
        /// </summary>
        private readonly IOneShotTimer messageQueueExecutionTimer;
        /// <summary>
        /// Wait before a centered message is retried while in fullscreen or launcher-visible mode.
        /// </summary>
        private readonly TimeSpan fullScreenRetryPeriode;
        private readonly TimeSpan defaultRetryTimePeriode;
        private bool disposed;
        private NotificationMessageWindow notificationMessageWindow;
        private Queue<NotificationMessage> notificationMessageQueue;

        public NotificationMessageHandler(
            ILauncherMainWindow launcherMainWindow,
            IUriHandler uriHandler,
            IServiceStatusHtmlMessageFactory serviceStatusHtmlMessageFactory)
        {
            this.launcherMainWindow = launcherMainWindow;
            this.uriHandler = uriHandler;
            this.lastServiceStatusDictionary = new Dictionary<string, Status>();
            this.serviceStatusHtmlMessageFactory = serviceStatusHtmlMessageFactory;
            this.messageQueueExecutionTimer = new OneShotTimer();
            messageQueueExecutionTimer.Elapsed += (s, e) => ExecuteCurrentMessage();
            // A 6-second gap between consecutive messages. It is also the retry period after a
            // non-centered message is dropped.
            this.defaultRetryTimePeriode = TimeSpan.FromMilliseconds(6000);

            int fullScreenMaxRetryPeriod;
            // The setting is read as whole minutes. For example, "45" gives 45 minutes, while
            // "abc" or a missing value falls back to 30 minutes.
            if (!int.TryParse(OeSharedSettings.FullScreenModeRetryPeriode, out fullScreenMaxRetryPeriod))
            {
                fullScreenMaxRetryPeriod = 30;
            }

            this.fullScreenRetryPeriode = TimeSpan.FromMinutes(fullScreenMaxRetryPeriod);
        }

        private Queue<NotificationMessage> NotificationMessageQueue
        {
            // Created on first use and never replaced, so the same instance serves as the lock for
            // every queue access.
            get { return this.notificationMessageQueue ?? (this.notificationMessageQueue = new Queue<NotificationMessage>()); }
        }

        private Status GetLastServiceStatus(string serviceIdentifier)
        {
            Status lastHandledStatus;
            if (!this.lastServiceStatusDictionary.TryGetValue(serviceIdentifier, out lastHandledStatus))
            {
                // A first report for a service counts as coming from Installed. With the shown
                // factory, a first Installed report therefore produces no message.
                lastHandledStatus = Status.Installed;
                this.lastServiceStatusDictionary[serviceIdentifier] = lastHandledStatus;
            }

            return lastHandledStatus;
        }

        private void SaveLastServiceStatus(string serviceIdentifier, Status status)
        {
            this.lastServiceStatusDictionary[serviceIdentifier] = status;
        }

        public void ShowServiceStatusMessage(string serviceIdentifier, string serviceName, Status currentStatus)
        {
            // The service identifier "abs" never produces a notification, and its status is not
            // recorded.
            if (serviceIdentifier == "abs")
            {
                return;
            }

            Status lastHandledStatus = GetLastServiceStatus(serviceIdentifier);

            string htmlMessage = null;

            // If the factory throws, the error is logged and handled like a null message, so the
            // status is still saved below.
            try
            {
                htmlMessage = this.serviceStatusHtmlMessageFactory.GetHtmlMessage(
                    serviceIdentifier,
                    serviceName,
                    currentStatus,
                    lastHandledStatus);
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Error occured while calculating notification height and width!");
            }

            // The status is saved even when no message results, so the next call compares against
            // it. For example, Downloading then DownloadError yields an error message, but a
            // second DownloadError yields none.
            SaveLastServiceStatus(serviceIdentifier, currentStatus);

            // If no message is available, do not show a notification window.
            if (htmlMessage == null)
            {
                return;
            }

            // Service messages use an empty display value, which maps to the system tray area, a
            // one-day duration and a one-second delay.
            ShowHtmlMessage(htmlMessage, string.Empty, TimeSpan.FromDays(1), TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Hides the current notification window if one exists and is visible. Queued messages are
        /// left untouched.
        /// </summary>
        public void HideServiceStatusMessage()
        {
            if (this.notificationMessageWindow == null)
            {
                return;
            }

            if (this.notificationMessageWindow.IsVisible)
            {
                this.notificationMessageWindow.Hide();
            }
        }

        public void ShowHtmlMessage(string htmlMessage, string display, TimeSpan displayDuration, TimeSpan displayDelay)
        {
            lock (this.NotificationMessageQueue)
            {
                this.NotificationMessageQueue.Enqueue(
                    new NotificationMessage
                        {
                            Message = htmlMessage,
                            Display = display,
                            DisplayDuration = displayDuration,
                            DisplayDelay = displayDelay
                        });
            }

            // If the timer is pending, the new message waits for the timer or the window-load
            // handler. Otherwise the head is processed now, and the head may be an earlier message
            // rather than this one.
            if (!this.messageQueueExecutionTimer.IsRunning)
            {
                ExecuteCurrentMessage();
            }
        }

        private void ExecuteCurrentMessage()
        {
            NotificationMessage notificationMessage;
            lock (this.NotificationMessageQueue)
            {
                // Peek leaves the message in place. It is removed only after it is shown or
                // dropped, so a deferred message is retried as the head.
                notificationMessage = this.NotificationMessageQueue.Peek();
            }

            if (notificationMessage == null)
            {
                return;
            }

            // A fullscreen window or a visible launcher window suppresses display. The launcher's
            // visibility is read on the UI thread.
            if (ActiveWindow.IsFullScreen() || UiThreadHelper.InvokeUiThreadSynchronusly(() => launcherMainWindow.IsVisible))
            {
                ProcessNotificationMessageInGameMode(notificationMessage);
                return;
            }

            // The delay applies once. It is zeroed after the timer starts, so when the timer fires
            // the same message goes straight to display. For example, a service message waits one
            // second and then shows.
            if (notificationMessage.DisplayDelay > TimeSpan.Zero)
            {
                this.messageQueueExecutionTimer.Start(notificationMessage.DisplayDelay);
                notificationMessage.DisplayDelay = TimeSpan.Zero;
                return;
            }

            QueueNotifmessageOnUiThread(notificationMessage);
        }

        /// <summary>
        /// In this mode, non-centered messages are dropped and the next one is scheduled after 6
        /// seconds. Centered messages stay at the head and are retried after the fullscreen retry
        /// period.
        /// </summary>
        private void ProcessNotificationMessageInGameMode(NotificationMessage notificationMessage)
        {
            // Non center display messages should be ignored and removed from queue
            if (notificationMessage.Display != "center")
            {
                lock (this.NotificationMessageQueue)
                {
                    this.NotificationMessageQueue.Dequeue();
                    if (this.NotificationMessageQueue.Count > 0)
                    {
                        this.messageQueueExecutionTimer.Start(this.defaultRetryTimePeriode);
                    }
                }
                return;
            }

            // If notification message is centered, then we allow it through when user exits fullscreen
            this.messageQueueExecutionTimer.Start(this.fullScreenRetryPeriode);
        }

        private void QueueNotifmessageOnUiThread(NotificationMessage notificationMessage)
        {
            // The message is handed to the UI thread and then removed from the queue. Any
            // remaining message runs 6 seconds later through the timer.
            UiThreadHelper.InvokeUiThread<string, string, TimeSpan>(
                DisplayMessageInNotificationWindow,
                 notificationMessage.Message,
                 notificationMessage.Display,
                 notificationMessage.DisplayDuration);

            lock (this.NotificationMessageQueue)
            {
                this.NotificationMessageQueue.Dequeue();
            }

            if (this.NotificationMessageQueue.Count > 0)
            {
                this.messageQueueExecutionTimer.Start(this.defaultRetryTimePeriode);
            }
        }

        private void DisplayMessageInNotificationWindow(string htmlMessage, string display, TimeSpan displayDuration)
        {
            try
            {
                // If the launcher window is visible at display time, the message is not shown and
                // is not put back in the queue.
                if (launcherMainWindow.IsVisible)
                {
                    return;
                }

                // When the window is missing or hidden, a new one is built with the HTML. When it
                // is visible, its content is replaced and it is shown again at the requested
                // position.
                if (this.notificationMessageWindow == null || !this.notificationMessageWindow.IsVisible)
                {
                    CreateNotificationMessageWindow(htmlMessage).Show(displayDuration, GetWindowPosition(display));
                }
                else if (this.notificationMessageWindow.IsVisible)
                {
                    this.notificationMessageWindow.LoadContent(htmlMessage);
                    this.notificationMessageWindow.Show(displayDuration, GetWindowPosition(display));
                }
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Exception occures by displaying the message notification.");
            }
        }

        private NotificationMessageWindow CreateNotificationMessageWindow(string html)
        {
            // The new window replaces the field. Two handlers are attached: one for visibility
            // changes, which disposes the window once hidden, and one for load completion, which
            // drives the queue.
            this.notificationMessageWindow = new NotificationMessageWindow(
                html,
                new WindowHelper(),
                uriHandler,
                new HtmlDocumentReader(),
                new LauncherReadyInidicator(),
                new ScriptingCommandHandler(this.uriHandler));

            this.notificationMessageWindow.VisibleChanged += this.NotificationMessageWindowIsVisibleChanged;
            this.notificationMessageWindow.WebBrowser.OnWebBrowserLoadCompleted += NotifMessageLoaded;

            return this.notificationMessageWindow;
        }

        private void NotificationMessageWindowIsVisibleChanged(object sender, EventArgs eventArgs)
        {
            // A window that has become hidden is disposed and the field cleared, so the next
            // message creates a fresh window.
            if (!this.notificationMessageWindow.IsVisible && this.notificationMessageWindow != null)
            {
                this.notificationMessageWindow.Dispose();
                this.notificationMessageWindow = null;
            }
        }

        private void NotifMessageLoaded(object sender, WebBrowserDocumentCompletedEventArgs webBrowserDocumentCompletedEventArgs)
        {
            // When a page finishes loading while the timer is pending, the wait is cut short and
            // the current queue head is processed at once.
            if (this.messageQueueExecutionTimer.IsRunning)
            {
                this.messageQueueExecutionTimer.Stop();
                ExecuteCurrentMessage();
            }
        }

        private WindowPosition GetWindowPosition(string display)
        {
            // Only "center" maps to the center position. Any other value, including the empty
            // value used by service messages, goes to the system tray icon area.
            switch (display)
            {
                case "center":
                    return WindowPosition.Center;
                default:
                    return WindowPosition.SystrayIconArea;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the window and the timer only once. The disposed flag makes later calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.notificationMessageWindow != null)
                    {
                        this.notificationMessageWindow.Dispose();
                    }

                    if (this.messageQueueExecutionTimer != null)
                    {
                        this.messageQueueExecutionTimer.Dispose();
                    }
                }

                this.disposed = true;
            }
        }
    }
}
