/*
 * Rolls back an installation by uninstalling the rollback packages, and exposes the run as an
 * observable of progress values. Each subscription attaches handlers to the uninstallation engine,
 * then starts the work on a background thread. Engine progress events become items. The engine's
 * Finished event uninitializes the uninstall context and completes the sequence. An exception from
 * the background work ends it with an error.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Reactive.Disposables;
using Dalrotia.Spotlight.Bootstrapper.Reactive.Linq;

namespace Dalrotia.Spotlight.Bootstrapper.Services.Rollback
{
    [DryIocAttributes.ExportEx(typeof(IRollbackService))]
    internal sealed class RollbackService : IRollbackService
    {
        private readonly IUninstallationEngine _engine;
        private readonly IRollbackPackagesProvider _rollbackPackagesProvider;
        private readonly ITaskRunner _taskRunner;
        private readonly IOperationContext _operationContext;
        private readonly IInstallScheduler _installScheduler;

        public RollbackService(
            IUninstallationEngine engine,
            IRollbackPackagesProvider rollbackPackagesProvider,
            ITaskRunner taskRunner,
            IOperationContext operationContext,
            IInstallScheduler installScheduler)
        {
            _engine = engine;
            _rollbackPackagesProvider = rollbackPackagesProvider;
            _taskRunner = taskRunner;
            _operationContext = operationContext;
            _installScheduler = installScheduler;
        }

        public Reactive.IObservable<Progress> RollbackAsync()
        {
            return Observable.Create<Progress>(
                o =>
                    {
                        EventHandler<OverallProgressChangedEventArgs> onProgressChanged = (sender, e) => o.OnNext(e.Progress);
                        // Set to null first because the lambda below calls RemoveEventHandlers,
                        // which reads onFinished, and C# requires the variable to be definitely
                        // assigned before that capture.
                        EventHandler<EngineOperationFinishedEventArgs> onFinished = null;
                        onFinished = (sender, e) =>
                        {
                            // The context set up in Rollback is uninitialized before OnCompleted,
                            // so observers see completion only after this cleanup.
                            _operationContext.Uninitialize(OperationType.Uninstall);
                            RemoveEventHandlers();
                            o.OnCompleted();
                        };
                        Action removeHandlersAction = RemoveEventHandlers;
                        _engine.OverallProgressChanged += onProgressChanged;
                        _engine.Finished += onFinished;
                        // Handlers are attached before the background work starts, so early
                        // progress or Finished events are not missed.
                        // An engine that throws ends the rollback with that error instead of leaving it running.
                        _taskRunner.RunOnBackgroundThread(() =>
                        {
                            try
                            {
                                Rollback();
                            }
                            catch (Exception e)
                            {
                                // Handlers are detached before OnError, so later engine events no
                                // longer reach the observer.
                                RemoveEventHandlers();
                                o.OnError(e);
                            }
                        });

                        // Disposing the subscription only detaches the two handlers. It does not
                        // stop the background work already started.
                        return Disposable.Create(removeHandlersAction);

                        // Shared by the finish, error and dispose paths, so each of them detaches
                        // the same pair of handlers.
                        void RemoveEventHandlers()
                        {
                            _engine.OverallProgressChanged -= onProgressChanged;
                            _engine.Finished -= onFinished;
                        }
                    });
        }

        private void Rollback()
        {
            // The current install is stopped first, with a 30-second limit passed to the
            // scheduler. The uninstall context is then initialized and the packages are
            // uninstalled. Any exception from these steps is caught in RollbackAsync.
            _installScheduler.TerminateCurrent(TimeSpan.FromSeconds(30));
            _operationContext.Initialize(OperationType.Uninstall);
            var packagesToUninstall = _rollbackPackagesProvider.GetPackagesToUninstall();
            _engine.Uninstall(packagesToUninstall);
        }
    }
}
