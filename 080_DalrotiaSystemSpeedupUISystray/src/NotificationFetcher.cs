/*
 * Polls a notification service on a background task and shows each returned message as a balloon
 * tip on a tray icon. Start creates a cancellation source and a task that waits a minute, then
 * fetches repeatedly, pausing 1 s after a successful fetch and 30 s after a failed one. Stop
 * cancels that source and blocks until the task ends. IsPollThreadRunning guards both, so Start
 * does nothing while a task is live and Stop does nothing when none is.
 */
#region

using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

#endregion

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    public class NotificationFetcher
    {
        #region private fields

        private readonly NotifyIcon _icon;
        private readonly INotificationService _notificationService;
        private Task _pollThread;
        private CancellationTokenSource _cts;

        #endregion

        #region constructor

        public NotificationFetcher(NotifyIcon icon, INotificationService service)
        {
            _icon = icon;
            _notificationService = service;
        }

        #endregion

        #region poll thread

        /// <summary>
        /// A task that does not finish within 1 ms counts as running. A finished task is cleared
        /// here so that Start can create a new one.
        /// </summary>
        private bool IsPollThreadRunning()
        {
            if (_pollThread != null)
            {
                if (!_pollThread.Wait(1))
                {
                    return true;
                }
                // clean previous dead thread
                _pollThread = null;
            }
            return false;
        }

        #endregion

        #region notification message fetch

        /// <summary>
        /// Returns false when the host pipe is missing, the reply is not Success, or anything
        /// throws, which makes the poll loop back off 30 s. Returns true when there are no messages
        /// or when the service or icon is null.
        /// </summary>
        private bool FetchNewMessages()
        {
            try
            {
                if (_notificationService != null && _icon != null)
                {
                    if (!Utils.HostConnectionPipeExists())
                    {
                        return false;
                    }
                    var m = _notificationService.GetMessages(new NotificationGetMessagesArgs { SessionId = Process.GetCurrentProcess().SessionId });
                    if (m.Response != EResponse.Success)
                    {
                        return false;
                    }
                    if (m.Messages != null && m.Messages.Any())
                    {
                        foreach (var msg in m.Messages)
                        {
                            // Only messages that pass this filter are shown. Each shown message
                            // overwrites the previous balloon's text, and a message that formats
                            // to blank text is skipped.
                            if (Utils.ShowNotificationMessage(msg.MessageId))
                            {
                                _icon.BalloonTipIcon = ToolTipIcon.Info;
                                _icon.BalloonTipTitle = Localization.QuaneTo;
                                _icon.BalloonTipText = Utils.FormatNotificationMessage(msg.MessageId, msg.MessageParams);
                                if (!string.IsNullOrWhiteSpace(_icon.BalloonTipText))
                                {
                                    _icon.ShowBalloonTip(10);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region start/stop

        public void Start()
        {
            if (this.IsPollThreadRunning())
            {
                return;
            }
            _cts = new CancellationTokenSource();
            _pollThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    // wait a while after app startup before the first fetch
                    _cts.Token.WaitHandle.WaitOne(60000);

                    // The initial 60 s wait returns early on cancellation, and this check then
                    // skips the loop entirely.
                    while (!_cts.IsCancellationRequested)
                    {
                        if (FetchNewMessages())
                        {
                            // prevent spamming, wait 1 s before next fetch
                            _cts.Token.WaitHandle.WaitOne(1000);
                        }
                        else
                        {
                            // service is probably not running, longer delay
                            _cts.Token.WaitHandle.WaitOne(30000);
                        }
                    }
                }, _cts.Token);
        }

        public void Stop()
        {
            // _cts is not reset here; Start replaces it the next time it creates a task.
            if (!this.IsPollThreadRunning() || _cts == null)
            {
                return;
            }
            _cts.Cancel();
            // Blocks the caller until the loop sees cancellation. Because every wait wakes on
            // cancel, this lasts at most one fetch in progress.
            _pollThread.Wait();
        }

        #endregion
    }
}
