using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.ServiceModel;

namespace Dalrotia.OE.MiniGui
{
    /// <summary>
    /// The NotificationMessageHandler's responsibility is to show html-messages on a notification window, it appears in the lower right corner of the screen.
    ///
    /// </summary>
    public class NotificationMessageHandler : IDisposable
    {
        private readonly IMiniGuiAccessor miniGuiAccessor;
        private readonly IUriHandler uriHandler;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(WinCore.Utility.LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Last status a notice was built for, per service; an unknown service counts as Installed.
        /// </summary>
        private readonly Dictionary<string, Status> lastHandledServiceNotificationStatus;
        private readonly IServiceStatusHtmlMessageFactory serviceStatusHtmlMessageFactory;

        private readonly IShowNotificationMessageHandlerChecker showNotificationMessageHandlerChecker;
        private readonly IOneShotTimer messageQueueExecutionTimer;
        private NotificationMessageWindow notificationMessageWindow;
        private readonly TimeSpan fullScreenRetryPeriode;
        private readonly TimeSpan defaultRetryTimePeriode;
        private Queue<NotificationMessage> notificationMessageQueue;
        private bool disposed = false;

        public NotificationMessageHandler(IMiniGuiAccessor miniGuiAccessor, IUriHandler uriHandler, IServiceStatusHtmlMessageFactory serviceStatusHtmlMessageFactory, IShowNotificationMessageHandlerChecker showNotificationMessageHandlerChecker)
        {
            this.showNotificationMessageHandlerChecker = showNotificationMessageHandlerChecker;
            this.miniGuiAccessor = miniGuiAccessor;
            this.uriHandler = uriHandler;
            lastHandledServiceNotificationStatus = new Dictionary<string, Status>();
            this.serviceStatusHtmlMessageFactory = serviceStatusHtmlMessageFactory;

            messageQueueExecutionTimer = new OneShotTimer();
            // The timer is one-shot; every wait for a delay or retry restarts it, and its end runs
            // the head of the queue again.
            messageQueueExecutionTimer.Elapsed += (s, e) => { ExecuteCurrentMessage(); };

            defaultRetryTimePeriode = TimeSpan.FromMilliseconds(6000);
            int waitingPeriode;
            // The setting is in minutes; if it is missing or not a number, 30 minutes are used.
            if (!int.TryParse(OeSharedSettings.FullScreenModeRetryPeriode, out waitingPeriode))
            {
                waitingPeriode = 30;
            }

            fullScreenRetryPeriode = TimeSpan.FromMinutes(waitingPeriode);
        }

        private Queue<NotificationMessage> NotificationMessageQueue
        {
            get { return notificationMessageQueue ?? (notificationMessageQueue = new Queue<NotificationMessage>()); }
        }

        /// <summary>
        /// Gets information which state the related service was before they changed to the current state.
        /// </summary>
        /// <param name="serviceIdentifier"></param>
        /// <returns></returns>
        private Status GetLastHandledStatus(string serviceIdentifier)
        {
            Status loadedStatus;
            // A first-seen service is recorded as Installed, so its first Installed status shows
            // no notice.
            if (!this.lastHandledServiceNotificationStatus.TryGetValue(serviceIdentifier, out loadedStatus))
            {
                loadedStatus = Status.Installed;
                this.lastHandledServiceNotificationStatus[serviceIdentifier] = loadedStatus;
            }

            return loadedStatus;
        }

        /// <summary>
        ///  This method stores the last status of a service
        /// </summary>
        /// <param name="serviceIdentifier"></param>
        /// <param name="status"></param>
        private void SetLastHandledStatus(string serviceIdentifier, Status status)
        {
            this.lastHandledServiceNotificationStatus[serviceIdentifier] = status;
        }

        /// <summary>
        /// This method creates the message to be displayed for a specific service status change and calls
        /// ShowHtmlMessage.
        /// </summary>
        /// <param name="serviceIdentifier"></param>
        /// <param name="serviceName"></param>
        /// <param name="currentStatus"></param>
        public void ShowServiceStatusMessage(string serviceIdentifier, string serviceName, Status currentStatus)
        {
            // The notification for ABS is not required
            if (serviceIdentifier == "abs")
            {
                return;
            }

            string htmlMessage = null;

            try
            {
                // Building the HTML reads files and measures fonts; any failure is logged and no
                // notice is shown.
                htmlMessage = serviceStatusHtmlMessageFactory.GetHtmlMessage(serviceIdentifier, serviceName, currentStatus, GetLastHandledStatus(serviceIdentifier));
            }
            catch (Exception exception)
            {
                this.logger.Value.Error(exception, "Error occured while calculating notification height and width!");
            }

            if (htmlMessage == null)
            {
                return;
            }

            const string emptyDisplay = "";
            TimeSpan displayDuration = TimeSpan.FromDays(1);
            TimeSpan displayDelay = TimeSpan.FromSeconds(1);

            // Notices are shown only after a deploy error message and until a success message;
            // otherwise any visible notice is hidden.
            if (this.showNotificationMessageHandlerChecker.ShouldNotificationBeShown())
            {
                ShowHtmlMessage(htmlMessage, emptyDisplay, displayDuration, displayDelay);
            }
            else
            {
                HideActiveMessage();
            }

            // The status is recorded even when nothing was shown, so a later transition is judged
            // against it.
            SetLastHandledStatus(serviceIdentifier, currentStatus);
        }

        /// <summary>
        /// Will add the messages to a NotificationMessage queue.
        /// Only one type of message is displayed at a specific time on the Notification Window.
        /// </summary>
        /// <param name="htmlMessage"> The HTML message</param>
        /// <param name="display">  The display can be either "" or "center"
        /// This value specify where to show the message notification window on the screen.
        /// If no displey value is specified then the window is displayed in the lower right corner of the screen.</param>
        /// <param name="displayDuration"> How long should the message be visible, </param>
        /// <param name="displayDelay"> The notification window will be shown when the current time is greater then the displayDelay time</param>
        public void ShowHtmlMessage(string htmlMessage, string display, TimeSpan displayDuration, TimeSpan displayDelay)
        {
            // The queue is locked because messages can be added on one thread while the timer
            // processes them on another.
            lock (NotificationMessageQueue)
            {
                this.NotificationMessageQueue.Enqueue(new NotificationMessage
                {
                    Message = htmlMessage,
                    Display = display,
                    DisplayDuration = displayDuration,
                    DisplayDelay = displayDelay
                });
            }

            // While the timer runs the queue is already being processed, and the new message waits
            // its turn.
            if (messageQueueExecutionTimer.IsRunning == false)
            {
                ExecuteCurrentMessage();
            }
        }

        /// <summary>
        /// takes from the queue the first NotificationMessage and tries to show the message on the NotificationWindow
        /// </summary>
        private void ExecuteCurrentMessage()
        {
            NotificationMessage notificationMessage;
            // Peek throws on an empty queue instead of returning null, so the null check below
            // does not guard the empty case.
            lock (NotificationMessageQueue)
            {
                notificationMessage = NotificationMessageQueue.Peek();
            }

            // if there are no more messages in the message queue return
            if (notificationMessage == null)
            {
                return;
            }

            // check if miniGui is open
            if (ActiveWindow.IsFullScreen() || UiThreadHelper.InvokeUiThreadSynchronusly(miniGuiAccessor.MiniGuiIsVisible))
            {
                ProcessNotificationMessageInGameMode(notificationMessage);
                return;
            }

            // The first pass only starts the delay and sets it to zero, so the next timer pass
            // shows the message.
            if (notificationMessage.DisplayDelay > TimeSpan.Zero)
            {
                // update the timer and try again later
                messageQueueExecutionTimer.Start(notificationMessage.DisplayDelay);
                notificationMessage.DisplayDelay = TimeSpan.Zero;
                return;
            }

            // if the current time is greater then the time specified in TimeDelay then show the message on the notification window
            QueueNotifmessageOnUiThread(notificationMessage);

        }

        /// <summary>
        /// This method handles the behaviour when the game mode is activated.
        ///
        /// in order to show the notifications only when the PC is not used we need to stop querying the active window.
        /// This happens when the current time is greater then the retry period.
        ///
        /// </summary>
        /// <param name="notificationMessage"></param>
        private void ProcessNotificationMessageInGameMode(NotificationMessage notificationMessage)
        {
            // Centred messages wait and retry after the full-screen period; corner notices are
            // dropped while blocked.
            if (notificationMessage.Display == "center")
            {
                messageQueueExecutionTimer.Start(fullScreenRetryPeriode);
            }
            else
            {
                lock (NotificationMessageQueue)
                {
                    NotificationMessageQueue.Dequeue();
                }

                if (NotificationMessageQueue.Count > 0)
                {
                    this.messageQueueExecutionTimer.Start(this.defaultRetryTimePeriode);
                }
            }
        }

        /// <summary>
        /// This is Required due to the fact that we are changing to process from another thread. Needed for .net 2.0
        /// </summary>
        /// <param name="notificationMessage"></param>
        private void QueueNotifmessageOnUiThread(NotificationMessage notificationMessage)
        {
            // Runs the display on the UI thread, then removes the message and waits the 6-second
            // default before the next one.
            UiThreadHelper.InvokeUiThread<string, string, TimeSpan>(DisplayMessageInNotificationWindow, notificationMessage.Message, notificationMessage.Display, notificationMessage.DisplayDuration);

            lock (NotificationMessageQueue)
            {
                this.NotificationMessageQueue.Dequeue();
            }

            if (NotificationMessageQueue.Count > 0)
            {
                this.messageQueueExecutionTimer.Start(this.defaultRetryTimePeriode);
            }
        }

        private void DisplayMessageInNotificationWindow(string htmlMessage, string display, TimeSpan displayDuration)
        {
            try
            {
                // The main panel may have opened since the queue check, so it is checked again
                // here on the UI thread.
                if (miniGuiAccessor.MiniGuiIsVisible())
                {
                    return;
                }

                // A hidden window has been or will be disposed, so a new one is created rather
                // than reused.
                if (notificationMessageWindow == null || notificationMessageWindow.IsVisible == false)
                {
                    CreateNotificationMessageWindow(htmlMessage).Show(displayDuration, GetWindowPosition(display));
                }
                else if (notificationMessageWindow.IsVisible)
                {
                    notificationMessageWindow.LoadContent(htmlMessage);
                    notificationMessageWindow.Show(displayDuration, GetWindowPosition(display));
                }
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Exception occures by displaying the message notification.");
            }
        }

        /// <summary>
        /// Creates a notification message window object
        /// This method creates the notificationWindow
        /// </summary>
        /// <param name="html">The html message which is displayed in the notification window</param>
        /// <returns></returns>
        private NotificationMessageWindow CreateNotificationMessageWindow(string html)
        {
            notificationMessageWindow = new NotificationMessageWindow(html, new WindowHelper(), uriHandler, new HtmlDocumentReader(), new LauncherReadyInidicator(), new ScriptingCommandHandler(uriHandler));
            notificationMessageWindow.VisibleChanged += this.NotificationMessageWindowIsVisibleChanged;
            notificationMessageWindow.WebBrowser.OnWebBrowserLoadCompleted += this.NotifMessageLoaded;
            return notificationMessageWindow;
        }

        /// <summary>
        /// Once hidden, the window is disposed and dropped, so the next notice builds a fresh one.
        /// </summary>
        private void NotificationMessageWindowIsVisibleChanged(object sender, EventArgs eventArgs)
        {
            if (notificationMessageWindow != null && notificationMessageWindow.IsVisible == false)
            {
                notificationMessageWindow.Dispose();
                notificationMessageWindow = null;
            }
        }

        // Handle the case where the NotificationWindow attempts to display a message, but a Trojan Popup is currently
        // being displayed. Instead of waiting the default amount of time, we retry sooner.
        private void NotifMessageLoaded(object sender, WebBrowserDocumentCompletedEventArgs webBrowserDocumentCompletedEventArgs)
        {
            // if a message notification wants to be displayed retry the display process
            if (messageQueueExecutionTimer.IsRunning)
            {
                this.messageQueueExecutionTimer.Stop();
                ExecuteCurrentMessage();
            }
        }

        /// <summary>
        /// Calculates the position for the message window
        /// </summary>
        /// <param name="display"></param>
        /// <returns>The position of the message window</returns>
        private WindowPosition GetWindowPosition(string display)
        {
            // Anything other than "center", including empty or null, goes to the lower right
            // corner.
            switch (display)
            {
                case "center":
                    return WindowPosition.Center;
            }
            return WindowPosition.LowerRight;
        }

        public void HideActiveMessage()
        {
            if (notificationMessageWindow == null)
            {
                return;
            }

            if (notificationMessageWindow.IsVisible)
            {
                this.notificationMessageWindow.Hide();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeat calls do nothing because of the disposed flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // dispose managed objects
                if (notificationMessageWindow != null)
                {
                    notificationMessageWindow.Dispose();
                }

                if (messageQueueExecutionTimer != null)
                {
                    messageQueueExecutionTimer.Dispose();
                }
            }

            disposed = true;
        }
    }
}
