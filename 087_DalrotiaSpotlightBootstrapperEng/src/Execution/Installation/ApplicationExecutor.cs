/*
 * Coordinates deployment of application packages: each package is tracked in a shared list, then
 * sent either straight to installation with a bundled installer or to the download scheduler, and
 * after a successful download on to installation. Installations run one at a time through a FIFO
 * of pending entries: a context is built asynchronously for each installer, and only the head
 * entry is handed to the install scheduler, once its context exists and nothing else is
 * installing. Scheduler events are mapped back to their package through the tracking list and
 * re-raised with the package attached. Clearing that list on cancel sends every later scheduler
 * callback for in-flight work into cleanup paths instead of reporting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	[ExportEx(typeof(IApplicationExecutor))]
	public class ApplicationExecutor : IApplicationExecutor
	{
		private readonly IEngineSettings _settings;
		private readonly IBundledInstallerProvider _bundledInstallerProvider;
		private readonly Download.IDownloadScheduler _downloadScheduler;
		private readonly IInstallScheduler _installScheduler;
		private readonly ErrorReporting.IErrorReporter _errorReporter;
		private readonly IInstallationContextFactory _installationContextFactory;
		private readonly ILogger _logger;

		/// <summary>
		/// Packages currently being deployed. Lookups by DownloadInfo or InstallInfo expect at most
		/// one match each, because SingleOrDefault throws when several entries match.
		/// </summary>
		private readonly List<Configuration.ApplicationPackageInfo> _deployingPackageInfos = new List<Configuration.ApplicationPackageInfo>();
		private readonly object _deployingPackageInfosLock = new object();
		/// <summary>
		/// True while one installation is with the install scheduler. It is guarded by
		/// _pendingInstallationsLock and reset on each finish or skip.
		/// </summary>
		private bool _isInstalling;
		/// <summary>
		/// Installers waiting to run, in the order they became available. An entry may still lack
		/// its context.
		/// </summary>
		private readonly Queue<PendingInstallation> _pendingInstallations = new Queue<PendingInstallation>();
		private readonly object _pendingInstallationsLock = new object();

		public ApplicationExecutor(IEngineSettings settings, IBundledInstallerProvider bundledInstallerProvider, Download.IDownloadScheduler downloadScheduler,
			IInstallScheduler installScheduler, ErrorReporting.IErrorReporter errorReporter, IInstallationContextFactory installationContextFactory, ILogger<ApplicationExecutor> logger)
		{
			_settings = settings;
			_bundledInstallerProvider = bundledInstallerProvider;
			_downloadScheduler = downloadScheduler;
			_installScheduler = installScheduler;
			_errorReporter = errorReporter;
			_installationContextFactory = installationContextFactory;
			_logger = logger;

			_bundledInstallerProvider = bundledInstallerProvider;
			
			_downloadScheduler.Started += DownloadSchedulerOnStarted;
			_downloadScheduler.ProgressChanged += DownloadSchedulerOnProgressChanged;
			_downloadScheduler.Finished += DownloadSchedulerOnFinished;

			_installScheduler.Started += InstallSchedulerOnStarted;
			_installScheduler.Finished += InstallSchedulerOnFinished;
			_installScheduler.Retrying += InstallSchedulerOnRetrying;
		}

		public event EventHandler<DownloadStartedEventArgs> DownloadStarted;
		public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
		public event EventHandler<DownloadFinishedEventArgs> DownloadFinished;

		public event EventHandler<OperationEventArgs> InstallStarted;
		public event EventHandler<OperationFinishedEventArgs> InstallFinished;
		public event EventHandler<OperationFinishedEventArgs> InstallRetrying;

		/// <summary>
		/// Packages are processed in order. After each one, if it is no longer tracked, a failed
		/// required package has cancelled the run and emptied the list, so the remaining packages
		/// are not enqueued.
		/// </summary>
		public void Enqueue(params Configuration.ApplicationPackageInfo[] packages)
		{
			Guard.NotNull(packages, nameof(packages));
			foreach (var package in packages)
			{
				Enqueue(package);
				if (!TryGetPackageInfo(package.DownloadInfo, out _))
				{
					break;
				}
			}
		}

		/// <summary>
		/// The tracking list is cleared first so that callbacks from either scheduler for in-flight
		/// work no longer find a package and are cleaned up instead of reported.
		/// </summary>
		public void Cancel()
		{
			ClearPackageInfo();
			_installScheduler.ClearQueue();
			_downloadScheduler.Cancel();
		}

		private void Enqueue(Configuration.ApplicationPackageInfo package)
		{
			Guard.NotNull(package, nameof(package));
			Guard.NotNull(package.DownloadInfo, nameof(package.DownloadInfo));
			Guard.NotNull(package.InstallInfo, nameof(package.InstallInfo));

			// Registered before any scheduling so that scheduler events raised for this package
			// can already resolve it.
			lock (_deployingPackageInfosLock)
			{
				_deployingPackageInfos.Add(package);
			}

			// A bundled installer takes precedence over downloading. The package fails here only
			// when there is no bundled installer and downloads are disabled.
			var bundledInstaller = _bundledInstallerProvider.GetBundledInstaller(package.PackageId, package.DownloadInfo.CustomTargetFileName, package.InstallInfo.InstallerType);
			if (bundledInstaller != null)
			{
				_logger.Info($"Found bundled installer for {package.PackageId}.");
				EnqueueInstaller(bundledInstaller, package);
				return;
			}

			if (!_settings.IsDownloadDisabled)
			{
				_logger.Info($"Queueing {package.PackageId} for download");
				_downloadScheduler.Enqueue(package.DownloadInfo, package.Optional);
				return;
			}

			DownloadFinished?.Invoke(this,
				new DownloadFinishedEventArgs(package,
					Download.FinishedDownloadState.Fail,
					"Cannot proceed with installation: bundled installer not found."));
			HandleFailedPackage(package);
		}

		private void InstallSchedulerOnFinished(object sender, InstallationFinishedEventArgs e)
		{
			// No tracked package means the run was cancelled. The context is still cleaned up and
			// the install slot released so that queued entries keep draining.
			if (!TryGetPackageInfo(e.InstallationContext.InstallInfo, out var package))
			{
				e.InstallationContext.CleanUp();
				lock (_pendingInstallationsLock)
				{
					_isInstalling = false;
				}
				ProcessPendingInstallations();
				return;
			}

			// With ReuseDownload set, the installer files are kept rather than cleaned up.
			if (!package.DownloadInfo.ReuseDownload)
			{
				e.InstallationContext.CleanUp();
			}

			// A failed required package cancels everything through HandleFailedPackage before
			// InstallFinished is raised; the package captured earlier still goes into the event.
			if (e.OperationResult.Outcome != OperationOutcome.Success)
			{
				_errorReporter.Report(new ErrorReporting.ErrorReportData(e.OperationResult.ExitCode, package));
				HandleFailedPackage(package);
			}
			InstallFinished?.Invoke(this, new OperationFinishedEventArgs(package, e.OperationResult, e.IsRetry));

			lock (_pendingInstallationsLock)
			{
				_isInstalling = false;
			}
			ProcessPendingInstallations();
		}

		private void InstallSchedulerOnStarted(object sender, StartedEventArgs e)
		{
			if (TryGetPackageInfo(e.InstallationContext.InstallInfo, out var package))
			{
				InstallStarted?.Invoke(this, new OperationEventArgs(package));
			}
		}

		private void InstallSchedulerOnRetrying(object sender, InstallationFinishedEventArgs e)
		{
			if (TryGetPackageInfo(e.InstallationContext.InstallInfo, out var package))
			{
				InstallRetrying?.Invoke(this, new OperationFinishedEventArgs(package, e.OperationResult, e.IsRetry));
			}
			else
			{
				// A retry for a package that is no longer tracked has its context cleaned up
				// instead of being reported.
				e.InstallationContext.CleanUp();
			}
		}

		private void DownloadSchedulerOnFinished(object sender, Download.FinishedEventArgs args)
		{
			if (!TryGetPackageInfo(args.DownloadInfo, out var package))
			{
				return;
			}
			switch (args.State)
			{
				// A successful download is not reported here. Its DownloadFinished event is
				// deferred until the installer leaves the pending queue in
				// ProcessPendingInstallations.
				case Download.FinishedDownloadState.Success:
					EnqueueInstaller(args.File, package, args);
					break;
				case Download.FinishedDownloadState.Fail:
					DownloadFinished?.Invoke(this, new DownloadFinishedEventArgs(package, args));
					HandleFailedPackage(package);
					break;
			}
		}

		private void DownloadSchedulerOnProgressChanged(object sender, Download.ProgressChangedEventArgs e)
		{
			if (TryGetPackageInfo(e.DownloadContext.DownloadInfo, out var package))
			{
				DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(package, e.ProgressPercentage, e.BytesReceived, e.TotalBytesToReceive, e.Speed, e.RemainingTime));
			}
		}

		private void DownloadSchedulerOnStarted(object sender, Download.StartedEventArgs e)
		{
			if (TryGetPackageInfo(e.DownloadContext.DownloadInfo, out var package))
			{
				DownloadStarted?.Invoke(this, new DownloadStartedEventArgs(package, e.DownloadSource));
			}
		}

		/// <summary>
		/// downloadFinishedArgs is null for bundled installers, so no download event is raised for
		/// them later.
		/// </summary>
		private void EnqueueInstaller(FileInfo installerFile, Configuration.ApplicationPackageInfo package, Download.FinishedEventArgs downloadFinishedArgs = null)
		{
			_logger.Info($"Queueing {package.PackageId} for installation");
			// The entry is queued before its context is created, so queue order follows the order
			// in which installers became available, even if contexts are created out of order.
			PendingInstallation pendingInstallation = new PendingInstallation(package, downloadFinishedArgs);
			lock (_pendingInstallationsLock)
			{
				_pendingInstallations.Enqueue(pendingInstallation);
			}

			_installationContextFactory.Create(package, installerFile,
				onContextCreated: context =>
				{
					pendingInstallation.Context = context;
					ProcessPendingInstallations();
				},
				onError: () =>
				{
					// Queue<T> cannot remove an item from the middle, so the queue is rebuilt
					// without this entry while keeping the others in order.
					lock (_pendingInstallationsLock)
					{
						var remaining = _pendingInstallations.Where(p => p != pendingInstallation).ToList();
						_pendingInstallations.Clear();
						remaining.ForEach(_pendingInstallations.Enqueue);
					}
					DownloadFinished?.Invoke(this, new DownloadFinishedEventArgs(package, Download.FinishedDownloadState.SignatureVerificationFailed, "Signature verification failed"));
					HandleFailedPackage(package);
					ProcessPendingInstallations();
				});
		}

		/// <summary>
		/// Starts at most one installation. It returns while another installation is running, when
		/// the queue is empty, or when the head still has no context, so a ready later entry waits
		/// behind an unready head. For example, with entry A (no context) followed by entry B
		/// (context ready), nothing starts until A's context arrives.
		/// </summary>
		private void ProcessPendingInstallations()
		{
			PendingInstallation pendingInstallation;
			lock (_pendingInstallationsLock)
			{
				if (_isInstalling || !_pendingInstallations.Any() || _pendingInstallations.Peek().Context == null)
				{
					return;
				}
				pendingInstallation = _pendingInstallations.Dequeue();
				_isInstalling = true;
			}


			if (pendingInstallation.DownloadFinishedArgs != null)
			{
				DownloadFinished?.Invoke(this, new DownloadFinishedEventArgs(pendingInstallation.Package, pendingInstallation.DownloadFinishedArgs));
			}


			// An entry whose package was cancelled after queueing is cleaned up, and the next
			// entry is tried by recursion, one level for each skipped entry.
			if (!TryGetPackageInfo(pendingInstallation.Context.InstallInfo, out _))
			{
				pendingInstallation.Context.CleanUp();
				lock (_pendingInstallationsLock)
				{
					_isInstalling = false;
				}
				ProcessPendingInstallations();
				return;
			}
			_installScheduler.Enqueue(pendingInstallation.Context);
		}

		private bool TryGetPackageInfo(Configuration.DownloadInfo downloadInfo, out Configuration.ApplicationPackageInfo packageInfo)
		{
			lock (_deployingPackageInfosLock)
			{
				packageInfo = _deployingPackageInfos.SingleOrDefault(p => p.DownloadInfo == downloadInfo);
			}
			return packageInfo != null;
		}

		private bool TryGetPackageInfo(Configuration.InstallInfo installInfo, out Configuration.ApplicationPackageInfo packageInfo)
		{
			lock (_deployingPackageInfosLock)
			{
				packageInfo = _deployingPackageInfos.SingleOrDefault(p => p.InstallInfo == installInfo);
			}
			return packageInfo != null;
		}

		private void ClearPackageInfo()
		{
			lock (_deployingPackageInfosLock)
			{
				_deployingPackageInfos.Clear();
			}
		}

		/// <summary>
		/// A failed optional package fails on its own; a failed required package aborts the whole
		/// deployment.
		/// </summary>
		private void HandleFailedPackage(Configuration.ApplicationPackageInfo package)
		{
			if (!package.Optional)
			{
				Cancel();
			}
		}
	}
}
