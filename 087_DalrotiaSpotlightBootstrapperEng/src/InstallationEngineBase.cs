/*
 * Drives a package deployment through the download and install events raised by the application
 * executor. A derived engine calls StartApplicationDeploy, which builds one operation per selected
 * package, each with a download task and an install task. It registers those tasks with overall
 * progress and enqueues the packages in comparer order. The handlers wired in the constructor look
 * up the operation for each event and update its tasks, logging and tracking. They end the engine
 * operation on the first blocking failure, or once every operation has a result.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring;
using Dalrotia.Spotlight.Bootstrapper.Engine.Registration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Engine;

public abstract class InstallationEngineBase : Engine
{
    protected InstallationEngineBase(
        IInstallPackageInfoComparer packageInfoComparer,
        IDetector detector,
        IEventTracker eventTracker,
        ILogger logger,
        IApplicationExecutor applicationExecutor,
        IUninstallerRegistrar uninstallerRegistrar,
        IOverallProgress overallProgress,
        IClock clock)
        : base(detector, logger, overallProgress, eventTracker, clock)
    {
        PackageInfoComparer = packageInfoComparer;
        ApplicationExecutor = applicationExecutor;
        UninstallerRegistrar = uninstallerRegistrar;

        // Each handler returns early when the event's package has no operation in Operations, so
        // events for packages outside the current deployment change nothing.
        ApplicationExecutor.DownloadStarted += OnApplicationExecutorDownloadStarted;
        ApplicationExecutor.DownloadProgressChanged += OnApplicationExecutorDownloadProgressChanged;
        ApplicationExecutor.DownloadFinished += OnApplicationExecutorDownloadFinished;
        ApplicationExecutor.InstallStarted += OnApplicationExecutorInstallStarted;
        ApplicationExecutor.InstallFinished += OnApplicationExecutorInstallFinished;
        ApplicationExecutor.InstallRetrying += OnApplicationExecutorInstallRetry;
    }

    protected IInstallPackageInfoComparer PackageInfoComparer { get; }

    protected IApplicationExecutor ApplicationExecutor { get; }

    protected IUninstallerRegistrar UninstallerRegistrar { get; }

    /// <summary>
    /// Derived engines may override this; by default the deployment counts as finished only when
    /// every stored operation has a result.
    /// </summary>
    protected virtual bool IsDeploymentFinished => Operations.IsFinished;

    /// <summary>
    /// Operations is replaced wholesale here, so operations from any earlier deployment are no
    /// longer found by the handlers.
    /// </summary>
    protected void StartApplicationDeploy(StatefulPackageStore packages, Func<StatefulPackageStore, IEnumerable<ApplicationPackageInfo>> packageSelector)
    {
        // The installed state is read once, before any work starts, so install tracking reports
        // the state each package had at the beginning.
        var packageOperations = packageSelector(packages)
            .Select(
                package =>
                    new PackageOperation(
                        package,
                        packages.GetState(package).IsInstalled,
                        new DownloadTask(Clock, package),
                        new InstallTask(Clock, package)))
            .OrderBy(operation => operation.Package, PackageInfoComparer);
        // Operations is assigned before any package is enqueued, so handlers fired for the first
        // package can already find its operation.
        Operations = new PackageOperationStorage(packageOperations);
        OverallProgress.AddTasks(Operations.Tasks);

        // Each package is enqueued on its own, as a one-element collection, in the order produced
        // by the comparer sort.
        Operations.GetAll().ForEach(operation => ApplicationExecutor.Enqueue([operation.Package]));
    }

    protected void CheckIfDeploymentIsFinished()
    {
        // Failed optional packages do not stop success here, because GetFailed returns only
        // blocking failures; a blocking failure has already raised FinishOperation in the handler
        // that recorded it.
        if (IsDeploymentFinished && !Operations.GetFailed().Any())
        {
            // The restart flag is true when any operation's result asked for a restart.
            FinishOperation(new EngineOperationFinishedEventArgs(EngineOperationResult.Success, Operations.IsRestartRequired));
        }
    }

    private void OnApplicationExecutorDownloadStarted(
        object? sender,
        DownloadStartedEventArgs args)
    {
        if (!Operations.TryGetOperation(args.PackageInfo, out var operation))
        {
            return;
        }

        // GetTask yields null when the operation has no task of that type, so the null-conditional
        // call skips it.
        operation.GetTask<DownloadTask>()?.Start();
        EventTracker.TrackDownloadStarted(args);
        Logger.Info($"Download started for {operation.Package.PackageId} ({args.DownloadSource})");
    }

    private void OnApplicationExecutorDownloadProgressChanged(
        object? sender,
        DownloadProgressChangedEventArgs args)
    {
        if (!Operations.TryGetOperation(args.PackageInfo, out var operation))
        {
            return;
        }

        operation.GetTask<DownloadTask>()?.UpdateProgress(args.BytesReceived, args.TotalBytesToReceive);
    }


    private void OnApplicationExecutorDownloadFinished(
        object? sender,
        DownloadFinishedEventArgs args)
    {
        if (!Operations.TryGetOperation(args.PackageInfo, out var operation))
        {
            return;
        }

        EventTracker.ComponentDownloadEnd(args);
        // Severity by state: Fail logs a warning, SignatureVerificationFailed logs an error, and
        // every other state logs information.
        Logger.Write(args.State == FinishedDownloadState.Fail ? TraceEventType.Warning : (args.State == FinishedDownloadState.SignatureVerificationFailed ? TraceEventType.Error : TraceEventType.Information), args.ToLogMessage());
        switch (args.State)
        {
            case FinishedDownloadState.Fail:
                {
                    // A required package that fails to download ends the whole engine operation
                    // with DownloadFailed and no restart; the early return leaves its download
                    // task unfinished.
                    if (!args.PackageInfo.Optional)
                    {
                        operation.Complete(OperationResult.DefaultFailed);
                        FinishOperation(new EngineOperationFinishedEventArgs(EngineOperationResult.DownloadFailed, false, args.PackageInfo.PackageId));
                        return;
                    }

                    // An optional package is marked failed so that IsFinished can still become
                    // true, and its download task is finished before the deployment is checked.
                    operation.Complete(OperationResult.DefaultFailed);
                    operation.GetTask<DownloadTask>()?.Finish();
                    CheckIfDeploymentIsFinished();
                }

                break;
            case FinishedDownloadState.Success:
                {
                    // A successful download sets no result; the operation completes only when its
                    // install finishes.
                    operation.GetTask<DownloadTask>()?.Finish();
                    break;
                }

            case FinishedDownloadState.SignatureVerificationFailed:
                {
                    if (!args.PackageInfo.Optional)
                    {
                        operation.Complete(OperationResult.DefaultFailed);
                        FinishOperation(new EngineOperationFinishedEventArgs(VerificationResult.InvalidSignature, args.PackageInfo.PackageId));
                        return;
                    }

                    operation.Complete(OperationResult.DefaultFailed);
                    operation.GetTask<DownloadTask>()?.Finish();
                    CheckIfDeploymentIsFinished();
                    break;
                }

            // These states leave the operation open, so the deployment keeps waiting for a later
            // event for this package.
            case FinishedDownloadState.Cancelled:
            case FinishedDownloadState.TryNextUrl:
                break;

            default:
                break;
        }
    }

    private void OnApplicationExecutorInstallStarted(
        object? sender,
        OperationEventArgs args)
    {
        if (!Operations.TryGetOperation(args.PackageInfo, out var operation))
        {
            return;
        }

        EventTracker.ComponentInstallStart(args, operation.WasInitiallyInstalled, false);
        // A failing pre-install action is logged and swallowed, and the installation still goes
        // ahead.
        try
        {
            args.PackageInfo.InstallInfo.PreInstallAction?.Invoke();
        }
        catch (Exception e)
        {
            Logger.Error(e, "Failed to execute pre-installation action");
        }

        Logger.Info($"Installation started for {operation.Package.PackageId} ({operation.Package.InstallInfo.Arguments})");
        operation.GetTask<InstallTask>()?.Start();

        if (operation.Package.HasGlobalUninstaller)
        {
            UninstallerRegistrar.SetGlobalUninstallerFlag();
        }
    }

    private void OnApplicationExecutorInstallRetry(
        object? sender,
        OperationFinishedEventArgs args)
    {
        if (!Operations.TryGetOperation(args.PackageInfo, out var operation))
        {
            return;
        }

        // The failed attempt is reported as ended, and a new start is then tracked with the retry
        // flag set. The operation result and the install task are left untouched, so progress
        // continues as one installation.
        var properties = ProcessResult(args, args.PackageInfo.InstallInfo.PostRetryInstallAction);
        EventTracker.ComponentInstallEnd(args, operation.WasInitiallyInstalled, properties);
        Logger.Info($"Installation {args.OperationResult.Outcome.ToString().ToLower()} for {operation.Package.PackageId} with exit code {args.OperationResult.ExitCode}");
        EventTracker.ComponentInstallStart(args, operation.WasInitiallyInstalled, true);
        Logger.Info($"Retry installation started for {operation.Package.PackageId} ({operation.Package.InstallInfo.Arguments})");
    }

    private void OnApplicationExecutorInstallFinished(
        object? sender,
        OperationFinishedEventArgs args)
    {
        if (!Operations.TryGetOperation(args.PackageInfo, out var operation))
        {
            return;
        }

        // The uninstaller is registered only for a successful outcome of a package that carries
        // registration info.
        if (args.OperationResult.Outcome == OperationOutcome.Success &&
            operation.Package.UninstallerRegistrationInfo != null)
        {
            UninstallerRegistrar.RegisterUninstaller(operation.Package.UninstallerRegistrationInfo);
        }

        Logger.Info($"Installation {args.OperationResult.Outcome.ToString().ToLower()} for {operation.Package.PackageId} with exit code {args.OperationResult.ExitCode}");
        operation.GetTask<InstallTask>()?.Finish();
        var properties = ProcessResult(args, args.PackageInfo.InstallInfo.PostInstallAction);
        EventTracker.ComponentInstallEnd(args, operation.WasInitiallyInstalled, properties);

        // HasBlockingFailure then holds for a required package whose outcome is not Success. An
        // optional package with a failing exit code falls through to the completion check instead.
        operation.Complete(args.OperationResult);
        if (operation.HasBlockingFailure)
        {
            // The restart flag comes from this package's result alone, not from the other
            // operations.
            FinishOperation(new EngineOperationFinishedEventArgs(EngineOperationResult.InstallationFailed, args.OperationResult.IsRestartRequired, args.PackageInfo.PackageId));
            return;
        }

        CheckIfDeploymentIsFinished();
    }
}
