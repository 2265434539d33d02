/*
 * Runs a service deployment in two stages, download then install, and republishes each stage's
 * events as events that carry the original deploy message. Deploy turns a message into a command
 * for the active session's user, records a work item and hands the command's download packages to
 * the downloader. A successful download completion starts the installer, and the completion of the
 * last install package ends the deployment. Work items sit in a list locked on itself and are
 * found again from event arguments by object reference, so the same package list and package
 * objects must flow through both stages. Cleanup drops the work item, and the deploy directory if
 * it is empty, on cancel, on failures after recording, and at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.FileDownloader;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    [Export(typeof(IServiceInstallProxy))]
    public class ServiceInstallProxy : IServiceInstallProxy, IInstallProxy
    {
        private readonly ISynchronizedDownloader synchronizedDownloader;
        private readonly ISynchronizedInstaller synchronizedInstaller;
        private readonly IDeployCommandConverter deployCommandConverter;
        private readonly ISessionManager sessionManager;
        private readonly ISystemIOWrapper systemIoWrapper;
        /// <summary>
        /// Resolved through LoggerFacade on the first access to Value.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Holds one entry per deployment in progress. Every read and write locks the list itself,
        /// because downloader events can be raised from thread-pool threads as well as from the
        /// calling thread.
        /// </summary>
        private readonly List<WorkItem> workItems = new List<WorkItem>();

        [ImportingConstructor]
        public ServiceInstallProxy(
            ISynchronizedDownloader synchronizedDownloader,
            ISynchronizedInstaller synchronizedInstaller,
            IDeployCommandConverter deployCommandConverter,
            ISessionManager sessionManager,
            ISystemIOWrapper systemIoWrapper)
        {
            this.synchronizedDownloader = synchronizedDownloader;
            // Every proxy event depends on matching these arguments back to a work item. Events
            // for lists this proxy never recorded, or has already cleaned up, are dropped by the
            // TryGetWorkItem checks.
            this.synchronizedDownloader.DownloadStarted += OnDownloadStarted;
            this.synchronizedDownloader.ProgressChanged += OnDownloadProgressChanged;
            this.synchronizedDownloader.DownloadCompleted += OnDownloadCompleted;

            this.synchronizedInstaller = synchronizedInstaller;
            this.deployCommandConverter = deployCommandConverter;
            this.sessionManager = sessionManager;
            this.systemIoWrapper = systemIoWrapper;

            this.synchronizedInstaller.InstallationStarted += OnInstallationStarted;
            this.synchronizedInstaller.ProgressChanged += OnInstallerProgressChanged;
            this.synchronizedInstaller.InstallationCompleted += OnInstallationCompleted;
        }

        public event EventHandler<InstallProxyDownloadStartedEventArgs> DownloadStarted;
        public event EventHandler<InstallProxyDownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<InstallProxyDownloadCompletedEventArgs> DownloadCompleted;

        public event EventHandler<InstallProxyInstallStartedEventArgs> InstallationStarted;
        public event EventHandler<InstallProxyInstallProgressChangedEventArgs> InstallProgressChanged;
        public event EventHandler<InstallProxyInstallCompletedEventArgs> InstallationCompleted;

        public bool IsBusy
        {
            get
            {
                // True while the downloader has a current or queued download or the installer
                // reports busy. It does not consult workItems.
                return synchronizedDownloader.IsBusy || synchronizedInstaller.IsBusy;
            }
        }

        /// <summary>
        /// Throws for a null message, an empty identifier or an invalid session. A service that is
        /// already in workItems is skipped with only a debug log and no event. A null conversion
        /// raises InstallationCompleted with InvalidDeplyMessage and records nothing, so it needs
        /// no cleanup.
        /// </summary>
        public void Deploy(ServiceDeployMessage deployMessage)
        {
            ValidateDeployMessage(deployMessage);

            if (IsServiceAlreadyDeploying(deployMessage))
            {
                logger.Value.Debug("Service '" + deployMessage.ServiceIdentifier + "' can't be deployed. It's already deploying.");
                return;
            }

            var activeSession = sessionManager.GetActiveSession();
            if (!activeSession.IsValid)
            {
                throw new InvalidSessionException();
            }

            // The active session's user SID is passed into the command the converter builds.
            var deployCommand = deployCommandConverter.Convert(deployMessage, activeSession.UserSid);

            if (deployCommand == null)
            {
                logger.Value.Error("Service '" + deployMessage.ServiceIdentifier + "' can't be deployed. Invalid deploy message.");
                InstallationCompleted.SafeInvoke(this, new InstallProxyInstallCompletedEventArgs(deployMessage, null, 0, DeploymentResult.InvalidDeplyMessage, false, null));
                return;
            }

            // The work item must exist before Start is called. When the downloader is idle, Start
            // raises DownloadStarted on this same thread, and OnDownloadStarted can only find the
            // item by this command's DownloadPackages list reference.
            lock (workItems)
            {
                workItems.Add(new WorkItem(deployMessage.ServiceIdentifier, deployMessage, deployCommand));
            }

            try
            {
                synchronizedDownloader.Start(deployCommand.DownloadPackages);
            }
            catch (Exception e)
            {
                // If Start throws, the deployment is reported as a failed download with all totals
                // at zero. The work item is removed, so the same service can be deployed again.
                logger.Value.Error(e, "Service '" + deployMessage.ServiceIdentifier + "' can't be deployed. Not possible to download.");
                Cleanup(deployCommand);
                DownloadCompleted.SafeInvoke(this, new InstallProxyDownloadCompletedEventArgs(deployMessage, CompletedState.Error, 0, 0, 0, 0, e));
            }
        }

        /// <summary>
        /// Uses string Equals, which is ordinal and case-sensitive, so identifiers that differ only
        /// in case count as different services.
        /// </summary>
        public bool IsServiceAlreadyDeploying(ServiceDeployMessage deployMessage)
        {
            lock (workItems)
            {
                return workItems.Any(w => w.ServiceIdentifier.Equals(deployMessage.ServiceIdentifier));
            }
        }

        /// <summary>
        /// An empty identifier is reported with ArgumentNullException, the same as a null one.
        /// </summary>
        private void ValidateDeployMessage(ServiceDeployMessage deployMessage)
        {
            if (deployMessage == null)
            {
                throw new ArgumentNullException("deployMessage");
            }
            if (string.IsNullOrEmpty(deployMessage.ServiceIdentifier))
            {
                throw new ArgumentNullException("ServiceIdentifier");
            }
        }

        /// <summary>
        /// Cancels by service identifier in both stages, whichever of them holds it, and then
        /// removes the work item. No completion event is raised here, and the downloader does not
        /// report completion for a download it cancelled.
        /// </summary>
        public void Cancel(string serviceIdentifier)
        {
            synchronizedDownloader.Cancel(serviceIdentifier);
            synchronizedInstaller.Cancel(serviceIdentifier);

            WorkItem workItem;
            if (!TryGetWorkItem(serviceIdentifier, out workItem))
            {
                return;
            }

            Cleanup(workItem.DeployCommand);
        }

        /// <summary>
        /// Lifts the downloader's start event to DownloadStarted for the deployment whose command
        /// owns that exact package list.
        /// </summary>
        private void OnDownloadStarted(object sender, SynchronizedDownloaderStartedEventArgs downloaderStartedEventArgs)
        {
            WorkItem workItem;
            if (!TryGetWorkItem(downloaderStartedEventArgs.PackageItems, out workItem))
            {
                return;
            }

            DownloadStarted.SafeInvoke(this, new InstallProxyDownloadStartedEventArgs(workItem.DeployMessage));
        }

        private void OnDownloadProgressChanged(object sender, SynchronizedDownloaderProgressChangedEventArgs progressChangedEventArgs)
        {
            WorkItem workItem;
            if (!TryGetWorkItem(progressChangedEventArgs.PackageItems, out workItem))
            {
                return;
            }

            // The downloader's multi-file progress is passed on unchanged, tagged with the deploy
            // message.
            DownloadProgressChanged.SafeInvoke(this, new InstallProxyDownloadProgressChangedEventArgs(workItem.DeployMessage, progressChangedEventArgs.MultiDownloadFileProgressChangedArgs));
        }

        private void OnDownloadCompleted(object sender, SynchronizedDownloaderCompletedEventArgs completedEventArgs)
        {
            WorkItem workItem;
            if (!TryGetWorkItem(completedEventArgs.PackageItems, out workItem))
            {
                return;
            }

            // Takes the first download, in the enumeration order of Downloads, whose state is
            // anything but Success. That download's state and error are then reported for the
            // whole deployment.
            var lastUnsuccessfulDownload = completedEventArgs.MultiDownloadFileCompletedArgs.Downloads.Values.FirstOrDefault(d => d.State != CompletedState.Success);

            if (lastUnsuccessfulDownload != null)
            {
                Cleanup(workItem.DeployCommand);
                InvokeDownloadCompleted(workItem.DeployMessage, lastUnsuccessfulDownload.State, completedEventArgs.MultiDownloadFileCompletedArgs, lastUnsuccessfulDownload.Error);
                return;
            }

            // Every install package must have a download under its InstallId key. The downloaded
            // file name becomes the package's InstallerPath before the installer runs.
            if (!TrySetInstallerPath(workItem, completedEventArgs.MultiDownloadFileCompletedArgs))
            {
                Cleanup(workItem.DeployCommand);
                InvokeDownloadCompleted(workItem.DeployMessage, CompletedState.Error, completedEventArgs.MultiDownloadFileCompletedArgs, new Exception(
                    "Download of one package from service '" + workItem.ServiceIdentifier + "' failed. Service will not be installed"));
                return;
            }

            // Success is reported before the installer is asked to start, so listeners see
            // DownloadCompleted before any installation event.
            InvokeDownloadCompleted(workItem.DeployMessage, CompletedState.Success, completedEventArgs.MultiDownloadFileCompletedArgs, null);

            try
            {
                synchronizedInstaller.Install(workItem.DeployCommand.InstallPackages);
            }
            catch (Exception e)
            {
                // A failure to start the installer is reported as CouldNotStartSetup, with the
                // exception message and no package.
                logger.Value.Error(e, "Service '" + workItem.ServiceIdentifier + "' can't be deployed. Not possible to install.");
                Cleanup(workItem.DeployCommand);
                InstallationCompleted.SafeInvoke(this, new InstallProxyInstallCompletedEventArgs(workItem.DeployMessage, null, 0, DeploymentResult.CouldNotStartSetup, false, e.Message));
            }
        }

        /// <summary>
        /// Maps the installer's start event back to its deployment through the package object
        /// itself.
        /// </summary>
        private void OnInstallationStarted(object sender, SynchronizedInstallerStartedEventArgs installerStartedEventArgs)
        {
            WorkItem workItem;
            if (!TryGetWorkItem(installerStartedEventArgs.InstallPackage, out workItem))
            {
                return;
            }

            // A start is reported only while no package of this deployment has finished, so with
            // packages installed one after another, listeners get a single InstallationStarted per
            // service.
            if (workItem.InstallationFinished.Values.Any(p => p))
            {
                return;
            }

            InstallationStarted.SafeInvoke(this, new InstallProxyInstallStartedEventArgs(workItem.DeployMessage));
        }

        private void OnInstallerProgressChanged(object sender, SynchronizedInstallerProgressChangedEventArgs progressChangedEventArgs)
        {
            WorkItem workItem;
            if (!TryGetWorkItem(progressChangedEventArgs.InstallPackage, out workItem))
            {
                return;
            }

            // Converts the installer's per-package value into a percentage for the whole
            // deployment.
            int progress = CalculateInstallationProgress(progressChangedEventArgs, workItem);

            InstallProgressChanged.SafeInvoke(this, new InstallProxyInstallProgressChangedEventArgs(workItem.DeployMessage, progress));
        }

        /// <summary>
        /// A failed package ends the whole deployment at once, reporting that package's exit code
        /// and result. A successful package is only marked as finished. When every package is
        /// marked, the deployment is cleaned up and reported using the last package's values.
        /// </summary>
        private void OnInstallationCompleted(object sender, SynchronizedInstallerCompletedEventArgs installerCompletedEventArgs)
        {
            WorkItem workItem;
            if (!TryGetWorkItem(installerCompletedEventArgs.InstallPackage, out workItem))
            {
                return;
            }
            if (!installerCompletedEventArgs.InstallationSucceeded)
            {
                Cleanup(workItem.DeployCommand);
                InstallationCompleted.SafeInvoke(this, new InstallProxyInstallCompletedEventArgs(workItem.DeployMessage, installerCompletedEventArgs.InstallPackage, installerCompletedEventArgs.ExitErrorCode, installerCompletedEventArgs.Result, installerCompletedEventArgs.InstallationSucceeded, null));
                return;
            }

            // The key is the package object from the event, which TryGetWorkItem has already
            // matched by reference to one of the keys added when the work item was built.
            workItem.InstallationFinished[installerCompletedEventArgs.InstallPackage] = true;

            if (workItem.InstallationFinished.Values.Any(p => p == false))
            {
                return;
            }

            Cleanup(workItem.DeployCommand);
            InstallationCompleted.SafeInvoke(this, new InstallProxyInstallCompletedEventArgs(workItem.DeployMessage, installerCompletedEventArgs.InstallPackage, installerCompletedEventArgs.ExitErrorCode, installerCompletedEventArgs.Result, installerCompletedEventArgs.InstallationSucceeded, null));
        }

        /// <summary>
        /// Removes every work item for the command's service, then deletes DeployPath only if it
        /// has neither subdirectories nor files. Any exception from the check or the delete is
        /// swallowed, so cleanup does not interrupt the reporting that follows it.
        /// </summary>
        private void Cleanup(DeployCommand deployCommand)
        {
            lock (workItems)
            {
                workItems.RemoveAll(w => w.ServiceIdentifier.Equals(deployCommand.ServiceIdentifier));
            }

            try
            {
                if (!systemIoWrapper.GetDirectories(deployCommand.DeployPath).Any() && !systemIoWrapper.GetFiles(deployCommand.DeployPath).Any())
                {
                    systemIoWrapper.DeleteDirectory(deployCommand.DeployPath, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Matches only the exact list instance that was passed to the downloader, which hands that
        /// same instance back in its events. An equal but distinct list would not match.
        /// </summary>
        private bool TryGetWorkItem(List<DownloadPackage> downloadPackages, out WorkItem workItem)
        {
            workItem = GetWorkItem(w => ReferenceEquals(w.DeployCommand.DownloadPackages, downloadPackages));
            return workItem != null;
        }

        /// <summary>
        /// Finds the deployment whose InstallPackages contains this very object.
        /// </summary>
        private bool TryGetWorkItem(InstallPackage installPackage, out WorkItem workItem)
        {
            workItem = GetWorkItem(w => w.DeployCommand.InstallPackages.Any(i => ReferenceEquals(i, installPackage)));
            return workItem != null;
        }

        /// <summary>
        /// Compares against the command's service identifier, the same value Cleanup uses to remove
        /// items.
        /// </summary>
        private bool TryGetWorkItem(string serviceIdentifier, out WorkItem workItem)
        {
            workItem = GetWorkItem(w => w.DeployCommand.ServiceIdentifier.Equals(serviceIdentifier));
            return workItem != null;
        }

        /// <summary>
        /// The search runs under the lock so it sees a consistent list while other threads add or
        /// remove items. The returned item is then used outside the lock.
        /// </summary>
        private WorkItem GetWorkItem(Func<WorkItem, bool> predicate)
        {
            lock (workItems)
            {
                return workItems.FirstOrDefault(predicate);
            }
        }

        /// <summary>
        /// Stops at the first package that has no download entry. Packages before it may already
        /// have InstallerPath set, but the caller cleans up the deployment in that case.
        /// </summary>
        private bool TrySetInstallerPath(WorkItem workItem, MultiDownloadFileCompletedArgs args)
        {
            foreach (var installPackage in workItem.DeployCommand.InstallPackages)
            {
                if (!args.Downloads.ContainsKey(installPackage.InstallId))
                {
                    logger.Value.Error("Download of one package of service '" + installPackage.ServiceIdentifier + "' failed. Service will not be installed");
                    return false;
                }

                installPackage.InstallerPath = args.Downloads[installPackage.InstallId].FileName;
            }

            return true;
        }

        private void InvokeDownloadCompleted(ServiceDeployMessage deployMessage, CompletedState state, MultiDownloadFileCompletedArgs args, Exception error)
        {
            // Copies the downloader's totals onto the proxy's own event.
            DownloadCompleted.SafeInvoke(this, new InstallProxyDownloadCompletedEventArgs(deployMessage, state, args.TotalProgress, args.TotalDownloadSpeedInKiloBytes, args.TotalBytesReceived, args.TotalBytes, error));
        }

        /// <summary>
        /// Each finished package counts as an equal share of 100, and the running package adds its
        /// own progress divided by the package count, all in integer arithmetic. Example: with 3
        /// packages, 1 finished and the current one at 50, 100 / 3 * 1 = 33, plus 50 / 3 = 16,
        /// gives 49.
        /// </summary>
        private int CalculateInstallationProgress(SynchronizedInstallerProgressChangedEventArgs progressChangedEventArgs, WorkItem workItem)
        {
            var finishedInstallations = workItem.InstallationFinished.Values.Count(m => m);
            return (100 / workItem.InstallationFinished.Count * finishedInstallations) + (progressChangedEventArgs.CurrentInstallationProgressValue / workItem.DeployCommand.InstallPackages.Count);
        }

        /// <summary>
        /// Pairs the original message with its converted command and tracks, for each install
        /// package, whether it has finished successfully.
        /// </summary>
        private class WorkItem
        {
            public WorkItem(string serviceIdentifier, ServiceDeployMessage deployMessage, DeployCommand deployCommand)
            {
                ServiceIdentifier = serviceIdentifier;
                DeployMessage = deployMessage;
                DeployCommand = deployCommand;
                // Every package starts as false. Dictionary.Add throws if two packages compare
                // equal, so a command must not list the same package twice.
                InstallationFinished = new Dictionary<InstallPackage, bool>();

                foreach (var installPackage in deployCommand.InstallPackages)
                {
                    InstallationFinished.Add(installPackage, false);
                }
            }

            public string ServiceIdentifier { get; private set; }
            public ServiceDeployMessage DeployMessage { get; private set; }
            public DeployCommand DeployCommand { get; private set; }
            public Dictionary<InstallPackage, bool> InstallationFinished { get; private set; }
        }
    }

    /// <summary>
    /// Holds the final state and totals of a deployment's download stage. Error carries the
    /// exception passed in by the proxy and is null on success.
    /// </summary>
    public class InstallProxyDownloadCompletedEventArgs : EventArgs
    {
        public InstallProxyDownloadCompletedEventArgs(ServiceDeployMessage serviceDeployMessage, CompletedState state, int totalProgress, int totalDownloadSpeedInKiloBytes, int totalBytesReceived, int totalBytes, Exception error)
        {
            ServiceDeployMessage = serviceDeployMessage;
            TotalProgress = totalProgress;
            TotalDownloadSpeedInKiloBytes = totalDownloadSpeedInKiloBytes;
            TotalBytesReceived = totalBytesReceived;
            TotalBytes = totalBytes;
            Error = error;
            State = state;
        }

        public ServiceDeployMessage ServiceDeployMessage { get; private set; }

        public int TotalProgress { get; private set; }

        public int TotalDownloadSpeedInKiloBytes { get; private set; }

        public int TotalBytesReceived { get; private set; }

        public int TotalBytes { get; private set; }

        public Exception Error { get; private set; }

        public CompletedState State { get; private set; }
    }

    public class InstallProxyDownloadProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Passes the downloader's multi-file progress through unchanged, tagged with the
        /// deployment it belongs to.
        /// </summary>
        public InstallProxyDownloadProgressChangedEventArgs(ServiceDeployMessage serviceDeployMessage, MultiDownloadFileProgressChangedArgs multiDownloadFileProgressChangedArgs)
        {
            ServiceDeployMessage = serviceDeployMessage;
            MultiDownloadFileProgressChangedArgs = multiDownloadFileProgressChangedArgs;
        }

        public ServiceDeployMessage ServiceDeployMessage { get; set; }

        public MultiDownloadFileProgressChangedArgs MultiDownloadFileProgressChangedArgs { get; private set; }
    }

    public class InstallProxyDownloadStartedEventArgs : EventArgs
    {
        public InstallProxyDownloadStartedEventArgs(ServiceDeployMessage serviceDeployMessage)
        {
            ServiceDeployMessage = serviceDeployMessage;
        }

        public ServiceDeployMessage ServiceDeployMessage { get; set; }
    }

    public class InstallProxyInstallCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// InstallPackage is null when the deployment failed before any package ran, as with an
        /// invalid message or a setup that could not start. The proxy sets ErrorMessage only in the
        /// second of those cases.
        /// </summary>
        public InstallProxyInstallCompletedEventArgs(ServiceDeployMessage serviceDeployMessage, InstallPackage installPackage, int exitErrorCode, DeploymentResult result, bool installationSucceeded,
            string errorMessage)
        {
            ServiceDeployMessage = serviceDeployMessage;
            InstallPackage = installPackage;
            ExitErrorCode = exitErrorCode;
            Result = result;
            InstallationSucceeded = installationSucceeded;
            ErrorMessage = errorMessage;
        }

        public ServiceDeployMessage ServiceDeployMessage { get; set; }
        public int ExitErrorCode { get; private set; }
        public bool InstallationSucceeded { get; set; }
        public DeploymentResult Result { get; set; }
        public InstallPackage InstallPackage { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class InstallProxyInstallProgressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The proxy passes the combined percentage over all packages, computed by
        /// CalculateInstallationProgress, not a single package's value.
        /// </summary>
        public InstallProxyInstallProgressChangedEventArgs(ServiceDeployMessage serviceDeployMessage, int currentInstallationProgressValue)
        {
            ServiceDeployMessage = serviceDeployMessage;
            CurrentInstallationProgressValue = currentInstallationProgressValue;
        }

        public ServiceDeployMessage ServiceDeployMessage { get; set; }
        public int CurrentInstallationProgressValue { get; set; }
    }

    public class InstallProxyInstallStartedEventArgs : EventArgs
    {
        /// <summary>
        /// The proxy raises this for a deployment's package starts only while none of its packages
        /// has finished.
        /// </summary>
        public InstallProxyInstallStartedEventArgs(ServiceDeployMessage serviceDeployMessage)
        {
            ServiceDeployMessage = serviceDeployMessage;
        }

        public ServiceDeployMessage ServiceDeployMessage { get; set; }
    }
}
