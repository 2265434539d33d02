/*
 * Drives one product's deployment through a small state machine. Start either skips an app that is
 * already installed, or requests elevated rights and then downloads the package (or takes a
 * package path from user defaults) and hands the file to the app installer. A license step can
 * follow. Each stage ends in an event handler from the downloader, installer or license applier,
 * which sets CurrentState and then starts the next stage or calls Stop. Progress handlers forward
 * percentages as they arrive. Stop raises the final DeploymentStateChanged at progress 100 and
 * reports the end to the deployment tracker, at most once per Start.
 */
using System;
using System.IO;
using Dalrotia.Connect.Installer.Deployment.Licensing;
using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.Package;
using Dalrotia.Connect.Installer.Security;
using Dalrotia.FileDownloader;
using Foundation;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public partial class AppDeployment : IProductDeployment, IDisposable
    {
        /// <summary>
        /// Stored verbatim as the message of LastDeploymentError when a download fails, so
        /// listeners get this id rather than the downloader's own error.
        /// </summary>
        private const string DownloadFailedErrorTextId = "DownloadFailedErrorText";
        /// <summary>
        /// Prefix for every log line, e.g. "Deploy Vpn: start" for the Vpn prototype.
        /// </summary>
        private readonly string deploymentLogPrefix;
        private readonly IFileDownloader fileDownloader;
        private readonly IAppInstaller appInstaller;
        private readonly ILicenseApplier licenseApplier;
        private readonly IAuthorizationContext authorizationContext;
        private readonly IAppInfo appInfo;
        private bool disposed;
        private IDeploymentTracker deploymentTracker;
        /// <summary>
        /// Together with stopped this gates Stop: it reports only after Start has set started, and
        /// only once until the next Start clears stopped.
        /// </summary>
        private bool started;
        private bool stopped;
        /// <summary>
        /// Set only when the installer reports success and never reset; it is sent with the
        /// end-of-deployment tracking call.
        /// </summary>
        private bool appWasInstalled;

        public event EventHandler<ProductDeploymentProgressEventArgs> DeploymentStateChanged;

        /// <summary>
        /// Subscribes to the collaborators' events at construction, so their callbacks drive this
        /// instance from the first Start on. licenseApplier may be null, and every later check for
        /// it then drops the license step.
        /// </summary>
        public AppDeployment(IAppInfo appInfo, IFileDownloader fileDownloader,
            IAppInstaller appInstaller, ILicenseApplier licenseApplier,
            IDeploymentTracker deploymentTracker, IAuthorizationContext authorizationContext)
        {
            this.appInstaller = appInstaller;
            this.authorizationContext = authorizationContext;
            this.appInstaller.ProgressChanged += AppInstaller_ProgressChanged;
            this.appInstaller.Finished += AppInstaller_Finished;

            this.fileDownloader = fileDownloader;
            this.fileDownloader.DownloadFileCompleted += FileDownloader_DownloadFileCompleted;
            this.fileDownloader.DownloadProgressChanged += FileDownloader_DownloadProgressChanged;

            if (licenseApplier != null)
            {
                this.licenseApplier = licenseApplier;
                licenseApplier.Finished += LicenseApplier_Finished;
                licenseApplier.ProgressChanged += LicenseApplier_ProgressChanged;
            }

            this.deploymentTracker = deploymentTracker;

            deploymentLogPrefix = $"Deploy {appInfo.Prototype}: ";
            this.appInfo = appInfo;
            CurrentState = ProductDeploymentState.NotStarted;
        }

        public ProductDeploymentState CurrentState { get; private set; }

        public int CurrentProgress { get; private set; }

        public ErrorInfo LastDeploymentError { get; private set; }

        /// <summary>
        /// Exposes the same appInfo object, typed as IProductInfo.
        /// </summary>
        public IProductInfo ProductInfo => appInfo;

        /// <summary>
        /// Maps the installer result to a state. Success sets Finished, cancel returns to
        /// NotStarted, and any other result becomes InstallationFailed with the installer's code
        /// and message stored as LastDeploymentError.
        /// </summary>
        private void AppInstaller_Finished(object sender, InstallationFinishedEventArgs e)
        {
            LogInstallationFinished(e);
            if (e.Result == InstallationResult.Succeeded)
            {
                appWasInstalled = true;
                CurrentState = ProductDeploymentState.Finished;

                if (licenseApplier != null)
                {
                    ApplyLicence();
                    // Returning here skips Stop, because LicenseApplier_Finished calls it once
                    // licensing ends.
                    return;
                }
            }
            else if (e.Result == InstallationResult.Canceled)
            {
                CurrentState = ProductDeploymentState.NotStarted;
            }
            else
            {
                CurrentState = ProductDeploymentState.InstallationFailed;
                LastDeploymentError = new ErrorInfo {Code = e.ErrorCode, Message = e.ErrorMessage};
            }

            Stop();
        }

        /// <summary>
        /// Clears stopped so the next Stop can report again; started stays true for the life of the
        /// instance.
        /// </summary>
        public void Start()
        {
            started = true;
            stopped = false;
            Log("start");

            deploymentTracker.TrackDeployStartedAsync(ProductInfo.Prototype);

            // An installed app is not reinstalled. The state becomes Skipped, but a license is
            // still applied when an applier exists.
            if (ProductInfo.IsInstalled())
            {
                Log("skipped - already installed");
                CurrentState = ProductDeploymentState.Skipped;
                if (licenseApplier != null)
                {
                    ApplyLicence();
                    return;
                }

                Stop();
                return;
            }

            try
            {
                Log("request elevated rights");
                // Rights are requested before any download, so a refusal here means nothing is
                // fetched.
                authorizationContext.RequestElevatedRights();
                CurrentState = ProductDeploymentState.Started;
                DeploymentStateChanged?.Invoke(this,
                    new ProductDeploymentProgressEventArgs(ProductInfo, CurrentState, 0));

                // A user-defaults key such as test_vpn_installer_path for the Vpn prototype points
                // to a local package when set, and that package replaces the download.
                var testInstallerPath = NSUserDefaults.StandardUserDefaults.StringForKey(
                    $"test_{appInfo.Prototype.ToString().ToLower()}_installer_path");

                if (testInstallerPath != null)
                {
                    Log($"use test package located at {testInstallerPath}");
                    StartInstallation(testInstallerPath);
                    return;
                }

                StartDownload();
            }
            catch (InstallationException e)
            {
                // Only InstallationException is caught; other exceptions leave Start. A canceled
                // authentication prompt is logged as a warning and leaves CurrentState unchanged,
                // while any other error marks the installation failed. In both cases Stop then
                // reports the end.
                if (e.InstallationError != InstallationError.AuthenticationCanceled)
                {
                    LogError($"request elevated rights failed {e.Message})");
                    CurrentState = ProductDeploymentState.InstallationFailed;
                }
                else
                    LogWarn("request elevated rights canceled");

                Stop();
            }
        }

        public void Stop()
        {
            Stop(LastDeploymentError, LastDeploymentError);
        }

        /// <summary>
        /// Takes separate errors for the final progress event and for the log and tracker. A
        /// canceled download passes null for the event, and a failed download tracks a more
        /// detailed error than listeners see. The event always carries progress 100, while the
        /// tracker gets CurrentProgress, the last percentage a handler stored.
        /// </summary>
        private void Stop(ErrorInfo progressErrorInfo, ErrorInfo trackingErrorInfo)
        {
            // Calls before Start and repeat calls return here, so the final event and tracking
            // happen once per run.
            if (stopped || !started)
                return;

            stopped = true;

            LogDeploymentFinished(trackingErrorInfo);
            DeploymentStateChanged?.Invoke(this,
                new ProductDeploymentProgressEventArgs<ErrorInfo>(ProductInfo, CurrentState, 100, progressErrorInfo));
            deploymentTracker.TrackDeployEndedAsync(ProductInfo.Prototype, CurrentState, false,
                CurrentProgress, trackingErrorInfo, appWasInstalled);
        }

        private void StartDownload()
        {
            var uri = UseBetaDownloadUri() ? appInfo.BetaDownloadUri : appInfo.DownloadUri;

            // Each download gets a fresh path under /tmp. The file actually installed is the
            // FileName reported on completion, not this path.
            var path = Path.Combine("/tmp", Guid.NewGuid().ToString());
            CurrentState = ProductDeploymentState.Downloading;
            CurrentProgress = 0;
            Log($"download {uri} to {path}");
            fileDownloader.DownloadFileAsyncPreserveServerFileName(uri, path);
        }

        /// <summary>
        /// True when the package download source is exactly the lower-cased name of Bc or Ihp, e.g.
        /// "bc". The comparison is case-sensitive, so "BC" or a null source selects the normal URI.
        /// </summary>
        private bool UseBetaDownloadUri() =>
            KnownDownloadSources.Bc.ToString().ToLower().Equals(PackageInfo.Current.DownloadSource)
            || KnownDownloadSources.Ihp.ToString().ToLower().Equals(PackageInfo.Current.DownloadSource);

        private void StartInstallation(string path)
        {
            CurrentState = ProductDeploymentState.Installing;
            CurrentProgress = 0;
            Log($"install {path}");
            appInstaller.InstallApp(path);
        }

        /// <summary>
        /// Sets ApplyLicense and announces it at progress 0 before calling Apply; the applier's
        /// Finished event then ends the run.
        /// </summary>
        private void ApplyLicence()
        {
            Log("apply license");
            CurrentState = ProductDeploymentState.ApplyLicense;
            DeploymentStateChanged?.Invoke(this,
                new ProductDeploymentProgressEventArgs(ProductInfo, CurrentState, 0));
            licenseApplier.Apply();
        }

        /// <summary>
        /// Always reports the Downloading state and attaches the downloader's raw arguments to the
        /// event.
        /// </summary>
        private void FileDownloader_DownloadProgressChanged(object sender, DownloadFileProgressChangedArgs e)
        {
            CurrentProgress = e.ProgressPercentage;
            DeploymentStateChanged?.Invoke(this,
                new ProductDeploymentProgressEventArgs<DownloadFileProgressChangedArgs>(ProductInfo,
                    ProductDeploymentState.Downloading, e.ProgressPercentage, e));
        }

        /// <summary>
        /// Success chains straight into installing the downloaded file. Cancel sets Canceled, sends
        /// no error in the event and tracks LastDeploymentError. Any other outcome stores the
        /// resource id for listeners and tracks the error that GetDownloadErrorInfo derives from
        /// e.Error.
        /// </summary>
        private void FileDownloader_DownloadFileCompleted(object sender, DownloadFileCompletedArgs e)
        {
            LogDownloadFinished(e.State);
            if (e.State == CompletedState.Succeeded)
            {
                StartInstallation(e.FileName);
                return;
            }

            if (e.State == CompletedState.Canceled)
            {
                CurrentState = ProductDeploymentState.Canceled;
                Stop(null, LastDeploymentError);
                return;
            }

            CurrentState = ProductDeploymentState.DownloadFailed;
            LastDeploymentError = new ErrorInfo {Message = DownloadFailedErrorTextId};
            Stop(LastDeploymentError, GetDownloadErrorInfo(e.Error));
        }

        private void AppInstaller_ProgressChanged(object sender, ProgressEventArgs e)
        {
            // The float is truncated for CurrentProgress, e.g. 42.9 becomes 42, while the event
            // carries the unrounded value.
            CurrentProgress = (int) e.Progress;
            DeploymentStateChanged?.Invoke(this,
                new ProductDeploymentProgressEventArgs(ProductInfo, ProductDeploymentState.Installing, e.Progress));
        }

        private void LicenseApplier_ProgressChanged(object sender, ProgressEventArgs e)
        {
            CurrentProgress = (int) e.Progress;
            DeploymentStateChanged?.Invoke(this,
                new ProductDeploymentProgressEventArgs(ProductInfo, ProductDeploymentState.ApplyLicense, e.Progress));
        }

        private void LicenseApplier_Finished(object sender, ApplyLicenseFinishedEventArgs e)
        {
            // Any non-null ErrorInfo gives LicenseFailed. The applier's error is not copied into
            // LastDeploymentError, so Stop reports whatever error was stored earlier.
            CurrentState =
                e.ErrorInfo == null ? ProductDeploymentState.LicenseApplied : ProductDeploymentState.LicenseFailed;
            Stop();
        }

        private void Log(string message) => Logger.Instance.Info(deploymentLogPrefix + message);

        private void LogWarn(string message) => Logger.Instance.Warn(deploymentLogPrefix + message);

        private void LogError(string message) => Logger.Instance.Error(deploymentLogPrefix + message);

        /// <summary>
        /// Whether the log says succeeded or failed depends only on whether an error is passed, not
        /// on CurrentState.
        /// </summary>
        private void LogDeploymentFinished(ErrorInfo errorInfo)
        {
            string result = errorInfo != null ? $"failed: {errorInfo.Message} code: {errorInfo.Code}" : "succeeded";
            Log("finished " + result);
        }

        /// <summary>
        /// States other than the three known ones log nothing.
        /// </summary>
        private void LogDownloadFinished(CompletedState state)
        {
            var result = string.Empty;
            switch (state)
            {
                case CompletedState.Succeeded:
                    result = "succeeded";
                    break;
                case CompletedState.Failed:
                    result = "failed";
                    break;
                case CompletedState.Canceled:
                    result = "canceled";
                    break;
                default:
                    return;
            }

            Log("download" + " " + result);
        }

        /// <summary>
        /// Only the Error result includes the code and message; unknown results are not logged.
        /// </summary>
        private void LogInstallationFinished(InstallationFinishedEventArgs eventArgs)
        {
            var result = string.Empty;
            switch (eventArgs.Result)
            {
                case InstallationResult.Succeeded:
                    result = "succeeded";
                    break;
                case InstallationResult.Error:
                    result =
                        $"failed. Error message: {eventArgs.ErrorMessage}, error code: {eventArgs.ErrorCode}";
                    break;
                case InstallationResult.Canceled:
                    result = "canceled";
                    break;
                default:
                    return;
            }

            Log("install" + " " + result);
        }

        /// <summary>
        /// Cancels any running download before disposing the downloader, and disposes the installer
        /// through SafeDispose. Repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    fileDownloader.CancelDownloadAsync();
                    fileDownloader.Dispose();
                    appInstaller.SafeDispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
