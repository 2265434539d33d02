/*
 * Handles one remote-support request. It fills an HTML popup from the request's message and
 * parameters, downloads an executable from the request's URL into a uniquely named temp file, and
 * opens the popup only after that download completes. Accepting runs the downloaded program.
 * Dismissing, or the end of an optional time-to-live timer, tears everything down through Close.
 * IsClosed turns true once the popup reference has been cleared.
 */
namespace Dalrotia.OE.Systray
{
    using Dalrotia.OE.MiniGui;
    using Dalrotia.OE.Systray.Interfaces;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Timers;
    using System.Windows.Forms;
    using Timer = System.Timers.Timer;

    internal class HandleRemoteRequest : IHandleRequest, IDisposable
    {
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        internal const string RemoteUrlParameterKey = "remoteURL";
        internal const string AcceptButtonId = "accept_button";
        internal const string DismissButtonId = "dismiss_button";

        private bool disposed;
        private string fileName;
        /// <summary>
        /// The GUID gives each instance its own file name, so two requests handled at once never
        /// write to or delete the same temp file.
        /// </summary>
        private readonly string logMeInDownloadFilename = "Support-LogMeInRescue-" + Guid.NewGuid() + ".exe";
        private Timer ttlTimer;
        private IMessagePopup messagePopup;
        private IProcessController logMeInProcess = new ProcessController();
        private IFileDownloader fileDownloader;

        public HandleRemoteRequest(IMessagePopup messagePopup)
        {
            this.messagePopup = messagePopup;

            this.fileDownloader = new FileDownloader();
        }

        ~HandleRemoteRequest()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Replacing this controller has to happen before Accept or Close use it, because Dispose
        /// sets it to null.
        /// </summary>
        public IProcessController LogMeInProcess
        {
            get { return this.logMeInProcess; }
            set { this.logMeInProcess = value; }
        }

        /// <summary>
        /// Set any replacement downloader before InitRequest, which subscribes to its events and
        /// starts the download.
        /// </summary>
        public IFileDownloader FileDownloader
        {
            get { return this.fileDownloader; }
            set { this.fileDownloader = value; }
        }

        public Timer TtlTimer
        {
            get { return this.ttlTimer; }
        }

        /// <summary>
        /// Parameters must contain the remoteURL key or the indexer fails, and a malformed URL
        /// makes the Uri constructor throw. The popup is loaded here but stays hidden until
        /// DownloadCompleted opens it.
        /// </summary>
        public void InitRequest(NotifRemoteRequestCommand notifRemoteRequest)
        {
            this.messagePopup.LoadDocument(MessageHtmlHelper
                                      .ReplacePlaceholders(notifRemoteRequest.HtmlMessage,
                                                           notifRemoteRequest.Parameters));

            this.messagePopup.RegisterClickHandler(AcceptButtonId, this.OnAcceptButtonClicked);
            this.messagePopup.RegisterClickHandler(DismissButtonId, this.OnDismissButtonClicked);

            // These handlers are subscribed before the download starts, so no completion, cancel
            // or error is raised without them.
            this.fileDownloader.DownloadFileCompleted += this.DownloadCompleted;
            this.fileDownloader.DownloadFileCanceled += this.DownloadCanceled;
            this.fileDownloader.DownloadFileError += this.DownloadError;

            var tempPath = Path.GetTempPath();
            this.fileName = Path.Combine(tempPath, this.logMeInDownloadFilename);
            this.fileDownloader.DownloadFileAsync(new Uri(notifRemoteRequest.Parameters[RemoteUrlParameterKey]),
                                                  this.fileName);

            this.SetTTL(notifRemoteRequest.AgeInSeconds, this.TimeToLiveElapsed);
        }

        protected void SetTTL(int ttlInSeconds, ElapsedEventHandler ttlElapsedHandler)
        {           
            // For example, 30 seconds becomes 30000 ms. The product is an int, so inputs above
            // about 2147483 seconds overflow it.
            int ttlInMilliseconds = ttlInSeconds * 1000;
            this.SetTttlInMilliSeconds(ttlInMilliseconds, ttlElapsedHandler);
        }

        protected void SetTttlInMilliSeconds(int ttlInMilliSeconds, ElapsedEventHandler ttlElapsedHandler)
        {
            // Only a positive value starts a one-shot timer. Zero starts no timer and logs
            // nothing, so the request never expires. A negative value only logs a warning.
            if (ttlInMilliSeconds > 0)
            {
                this.ttlTimer = new Timer(ttlInMilliSeconds);
                this.ttlTimer.Elapsed += ttlElapsedHandler;
                this.ttlTimer.AutoReset = false;
                this.ttlTimer.Enabled = true;
            }

            if (ttlInMilliSeconds < 0)
            {
                this.logger.Value.Warn("Cannot set the TTL (value = " + ttlInMilliSeconds + "). It is out of range");
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread unless a SynchronizingObject
        /// is set, and none is set here. Close therefore runs off the UI thread.
        /// </summary>
        private void TimeToLiveElapsed(object sender, ElapsedEventArgs e)
        {
            this.Close();
        }

		private void DownloadError(object sender, DownloadFileErrorArgs e)
		{
            this.logger.Value.Error(e.Error, "Error while downloading logMeIn executable");
        }

        private void DownloadCanceled(object sender, DownloadFileBaseArgs e)
        {
            this.logger.Value.Error("Download of " + e.FileName + " canceled!");
        }

        /// <summary>
        /// Only a finished download shows the popup. After an error or a cancel it stays hidden and
        /// the failure is only logged.
        /// </summary>
        private void DownloadCompleted(object sender, DownloadFileBaseArgs e)
		{
            this.messagePopup.OpenWithAnimation();

            this.logger.Value.Debug("HandleRemoteRequest displayed to the user!");

        }

        /// <summary>
        /// The timer is stopped first so a late TTL Close cannot kill the program just started. A
        /// start failure is only logged, and the popup closes either way. Dispose is not called on
        /// this path.
        /// </summary>
        public void OnAcceptButtonClicked(object sender, HtmlElementEventArgs e)
        {
            if (this.ttlTimer != null)
            {
                this.ttlTimer.Stop();
            }

            try
            {
                this.logMeInProcess.StartProcessAndLookUpChildProcesses(this.fileName, 10000);
            }
            catch(Exception ex)
            {
                this.logger.Value.Error("Error while starting " + this.fileName + ": " + ex.Message);
            }
            this.CloseMessagePopup();
        }

        public void OnDismissButtonClicked(object sender, HtmlElementEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Dispose runs last because it sets the downloader and process controller to null, which
        /// the earlier steps need. Each step checks for null, so a second Close passes through
        /// harmlessly.
        /// </summary>
        public void Close()
        {
            this.CloseMessagePopup();
            this.KillLogMeInProcess();
            this.CancelDownloadIfBusy();
            this.Dispose();
        }

        private void CancelDownloadIfBusy()
        {
            if (this.fileDownloader != null)
            {
                if (this.fileDownloader.IsBusy)
                {
                    // This waits up to 5 seconds for the cancel event. A timeout is logged and
                    // teardown continues.
                    bool downloadCanceled = this.CancelDownloadAndWaitUntilFinished(this.fileDownloader, TimeSpan.FromSeconds(5));
                    if (!downloadCanceled)
                    {
                        this.logger.Value.Warn("Could not cancel download of file " + this.fileName);
                    }
                }

                try
                {
                    // Deletion is tried whether or not a download was running. Any exception is
                    // logged as a warning and not rethrown.
                    this.fileDownloader.DeleteDownloadedFile();
                }
                catch
                {
                    this.logger.Value.Warn("Could not delete file " + this.fileName);
                }
            }
        }

        private void KillLogMeInProcess()
        {
            if (this.logMeInProcess != null)
            {
                if (this.logMeInProcess.ProcessIsRunning)
                {
                    this.logMeInProcess.KillProcess();
                    this.logMeInProcess.Close();
                }

                // The child is checked separately from the parent, so it is killed even when the
                // parent has already exited.
                if (this.logMeInProcess.ChildProcessIsRunning)
                {
                    this.logMeInProcess.KillAndCloseChildProcess();
                }
            }
        }

        private void CloseMessagePopup()
        {
            if (this.messagePopup != null)
            {
                if (this.messagePopup.IsVisible)
                {
                    this.messagePopup.CloseWithAnimation();
                }
                else
                {
                    this.messagePopup.Close();
                }

                // Setting the popup to null marks this request as closed for IsClosed and makes
                // later CloseMessagePopup calls do nothing.
                this.messagePopup = null;
            }
        }

        private bool CancelDownloadAndWaitUntilFinished(IFileDownloader fileDownloader, TimeSpan timeout)
        {
            // A manual-reset handle stays signalled, so a cancel event raised before WaitOne still
            // counts. The handler is attached before CancelDownload for the same reason. WaitOne
            // returns false when the timeout passes first.
            EventWaitHandle canceledWaitHndl = new EventWaitHandle(false, EventResetMode.ManualReset);

            fileDownloader.DownloadFileCanceled += delegate
                                                       {
                                                           canceledWaitHndl.Set();
                                                       };

            fileDownloader.CancelDownload();
            bool downloadCanceled = canceledWaitHndl.WaitOne(timeout, false);

            return downloadCanceled;
        }

        public bool IsClosed()
        {
            return this.messagePopup == null;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed objects are disposed only when disposing is true. A call from the finalizer only
        /// clears references. The disposed flag turns repeated calls into no-ops. The message popup
        /// is left to CloseMessagePopup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.fileDownloader != null)
                    {
                        this.fileDownloader.Dispose();
                    }

                    if (this.ttlTimer != null)
                    {
                        this.ttlTimer.Dispose();
                    }
                }

                this.fileDownloader = null;
                this.logMeInProcess = null;
                this.ttlTimer = null;
                this.disposed = true;
            }
        }
    }
}
