/*
 * Drives one product through download and installation and reports each step to listeners. Start
 * returns early when the product is already installed; otherwise it requests elevated rights and
 * begins an asynchronous download. The downloader's completion handler starts the installer, and
 * the installer's finished handler sets the final state. Progress from both stages is copied into
 * CurrentProgress and forwarded as DeploymentStateChanged events. Every ending path goes through
 * Stop, which raises one final event at progress 100 and records the end with the tracker; the
 * started and stopped flags let this happen at most once per Start.
 */
using System;
using System.IO;
using Dalrotia.Connect.Installer.Di;
using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.FileDownloader;

namespace Dalrotia.Connect.Installer
{
    public partial class AppDeployment : IAppDeployment, IDisposable
    {
        /// <summary>
        /// Resource key stored as the error message when a download fails;
        /// DeploymentFailedViewController looks it up in Resources and falls back to the key
        /// itself.
        /// </summary>
        private const string DownloadFailedErrorTextId = "DownloadFailedErrorText";
        private readonly IFileDownloader fileDownloader;
        private readonly IAppInstaller appInstaller;
        private readonly IAuthorizationContext authorizationContext;
        private bool disposed;
        private IAppDeploymentTracker appDeploymentTracker;
        /// <summary>
        /// Stop acts only after Start has set started, and stopped turns repeated Stop calls into
        /// no-ops until the next Start clears it.
        /// </summary>
        private bool started;
        private bool stopped;

        /// <summary>
        /// The handlers are attached once here, so every download or install this instance triggers
        /// reports back through them.
        /// </summary>
        public AppDeployment(
            IAppInfo productInfo,
            IFileDownloader fileDownloader,
            IAppInstaller appInstaller,
            IAppDeploymentTracker appDeploymentTracker,
            IAuthorizationContext authorizationContext)
        {
            this.appInstaller = appInstaller;
            this.authorizationContext = authorizationContext;
            this.appInstaller.ProgressChanged += this.AppInstaller_ProgressChanged;
            this.appInstaller.Finished += this.AppInstaller_Finished;

            this.fileDownloader = fileDownloader;
            this.fileDownloader.DownloadFileCompleted += this.FileDownloader_DownloadFileCompleted;
            this.fileDownloader.DownloadProgressChanged += this.FileDownloader_DownloadProgressChanged;

            this.appDeploymentTracker = appDeploymentTracker;

            this.ProductInfo = productInfo;
            this.CurrentState = AppDeploymentState.NotStarted;
        }

        public event EventHandler<AppDeploymentProgressEventArgs> DeploymentStateChanged;

        public AppDeploymentState CurrentState { get; private set; }
        public int CurrentProgress { get; private set; }
        public ErrorInfo LastDeploymentError { get; private set; }
        public IAppInfo ProductInfo { get; private set; }

        private void AppInstaller_Finished(object sender, InstallationFinishedEventArgs e)
        {

            // Completed maps to Finished, and Canceled resets to NotStarted with no error. Any
            // other result is a failure whose code and message are kept for the failure view and
            // for tracking.
            if (e.Result == InstallationResult.Completed)
            {
                this.CurrentState = AppDeploymentState.Finished;
            }
            else if (e.Result == InstallationResult.Canceled)
            {
                this.CurrentState = AppDeploymentState.NotStarted;
            }
            else
            {
                this.CurrentState = AppDeploymentState.InstallationFailed;
                this.LastDeploymentError = new ErrorInfo {Code = e.ErrorCode, Message = e.ErrorMessage };
            }

            // Stop raises the final event and tracks the end; because it sets stopped, a later
            // Stop call does nothing.
            this.Stop();
        }

        public void Start()
        {
            // Clearing stopped and the last error lets the same instance be started again after an
            // earlier run ended.
            started = true;
            this.stopped = false;
            this.LastDeploymentError = null;
            appDeploymentTracker.TrackDeployStarted(this.ProductInfo.Prototype);
            // An installed product ends at once as Skipped, without asking for rights or
            // downloading; BundleDeployment treats Skipped like Finished and moves on to the next
            // app.
            if (this.ProductInfo.IsInstalled())
            {
                this.CurrentState = AppDeploymentState.Skipped;
                Stop();
                return;
            }
            try
            {
                this.authorizationContext.RequestElevatedRights();

                this.CurrentState = AppDeploymentState.Started;
                // The Started event always carries progress 0; from here on, progress comes only
                // from the downloader and installer events.
                this.DeploymentStateChanged?.Invoke(this, new AppDeploymentProgressEventArgs(this.ProductInfo, this.CurrentState, 0));

                // Returns once the download is under way; completion arrives later through
                // FileDownloader_DownloadFileCompleted.
                StartDownload();
            }
            catch (InstallationException exception)
            {
                // When the user cancels the rights prompt, CurrentState is left unchanged, which
                // is NotStarted on a first run. Any other authorization failure becomes
                // InstallationFailed, and both cases end through Stop.
                if (exception.InstallationError != InstallationError.Canceled)
                {
                    this.CurrentState = AppDeploymentState.InstallationFailed;
                }

                this.Stop();
            }
        }

        public void Stop()
        {
            // Sends the same error to listeners and tracker; the private overload lets the
            // download paths send different ones.
            this.Stop(this.LastDeploymentError, this.LastDeploymentError);
        }

        private void Stop(ErrorInfo progressErrorInfo, ErrorInfo trackingErrorInfo)
        {
            if (stopped || !started)
            {
                return;
            }

            stopped = true;
            // The final event always reports progress 100, whatever the outcome, and carries the
            // error as ExtraInfo.
            this.DeploymentStateChanged?.Invoke(this, new AppDeploymentProgressEventArgs<ErrorInfo>(this.ProductInfo, this.CurrentState, 100, progressErrorInfo));
            // Passes sendAsync false, so the tracker uses TrackEventSync for the end event.
            appDeploymentTracker.TrackDeployEnded(this.ProductInfo.Prototype, this.CurrentState, false, this.CurrentProgress, trackingErrorInfo);
        }

        private void StartDownload()
        {
            // A fresh GUID name keeps repeated runs from colliding; the installer receives the
            // FileName from the completed event, not this path.
            var tempFileName = Path.Combine("/tmp", Guid.NewGuid().ToString());
            this.CurrentState = AppDeploymentState.Downloading;
            this.CurrentProgress = 0;
            // The beta URI is used only when UseBetaDownloadUri matches the package's download
            // source.
            var uri = UseBetaDownloadUri() ? this.ProductInfo.BetaDownloadUri : this.ProductInfo.DownloadUri;
            this.fileDownloader.DownloadFileAsyncPreserveServerFileName(uri, tempFileName);
        }

        private bool UseBetaDownloadUri()
        {
            // Compares the lower-cased names of Bc and Ihp with PackageInfo.Current.DownloadSource
            // using an ordinal, case-sensitive Equals. The source therefore has to be in lower
            // case to match.
            return KnownDownloadSources.Bc.ToString().ToLower().Equals(PackageInfo.Current.DownloadSource) ||
                   KnownDownloadSources.Ihp.ToString().ToLower().Equals(PackageInfo.Current.DownloadSource);
        }

        private void StartInstallation(string path)
        {
            // Progress is reset so the installer's percentages start from 0 and do not continue
            // from the download's 100.
            this.CurrentState = AppDeploymentState.Installing;
            this.CurrentProgress = 0;
            this.appInstaller.InstallApp(path);
        }

        private void FileDownloader_DownloadProgressChanged(object sender, DownloadFileProgressChangedArgs e)
        {
            this.CurrentProgress = e.ProgressPercentage;
            // Reports Downloading explicitly and attaches the downloader's args, so the progress
            // view can show byte counts and remaining time.
            this.DeploymentStateChanged?.Invoke(this, new AppDeploymentProgressEventArgs<DownloadFileProgressChangedArgs>(this.ProductInfo, AppDeploymentState.Downloading, e.ProgressPercentage, e));
        }

        private void FileDownloader_DownloadFileCompleted(object sender, DownloadFileCompletedArgs e)
        {
            // Completed moves on to installation. Canceled ends with no error shown to listeners,
            // while the tracker still gets LastDeploymentError. Any other state is a download
            // failure.
            if (e.State == CompletedState.Completed)
            {
                this.StartInstallation(e.FileName);
            }
            else if (e.State == CompletedState.Canceled)
            {
                this.CurrentState = AppDeploymentState.Canceled;
                this.Stop(null, this.LastDeploymentError);
            }
            else
            {
                this.CurrentState = AppDeploymentState.DownloadFailed;
                this.LastDeploymentError = new ErrorInfo { Message = DownloadFailedErrorTextId };
                // Listeners receive the resource-key error, and the tracker receives error info
                // built from e.Error.
                this.Stop(this.LastDeploymentError, this.GetDownloadErrorInfo(e.Error));
            }
        }

        private void AppInstaller_ProgressChanged(object sender, InstallationProgressEventArgs e)
        {
            // The float progress is truncated for CurrentProgress, so 42.7 becomes 42, while the
            // event still carries 42.7.
            this.CurrentProgress = (int)e.Progress;
            this.DeploymentStateChanged?.Invoke(this, new AppDeploymentProgressEventArgs(this.ProductInfo, AppDeploymentState.Installing, e.Progress));
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Any running download is cancelled before the downloader is disposed. The
                    // installer is released through SafeDispose.
                    this.fileDownloader.CancelDownloadAsync();
                    this.fileDownloader.Dispose();
                    this.appInstaller.SafeDispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion
    }
}
