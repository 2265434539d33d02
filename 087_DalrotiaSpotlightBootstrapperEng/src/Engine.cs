/*
 * Base for bootstrapper engines that run a package operation: StartOperation sets the semaphore
 * guard and resets overall progress, subclasses detect packages and drive executors, and
 * FinishOperation logs the outcome, clears the stored operations, releases the guard and raises
 * Finished. Progress changes from the shared IOverallProgress are re-raised as
 * OverallProgressChanged with the engine as sender. A derived class should end each started
 * operation through FinishOperation so the guard is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring;
using Dalrotia.Spotlight.Bootstrapper.Engine.Registration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
    public abstract class Engine : IEngine
    {
        public event EventHandler<EngineOperationFinishedEventArgs> Finished;
        public event EventHandler<OverallProgressChangedEventArgs> OverallProgressChanged;

        private readonly IDetector _detector;

        /// <summary>
        /// Set in StartOperation and released in FinishOperation, so the two calls bracket each
        /// operation.
        /// </summary>
        private readonly SemaphoreGuard _semaphoreGuard = new SemaphoreGuard();

        protected PackageOperationStorage Operations { get; set; } = new PackageOperationStorage();

        protected Engine(
            IDetector detector,
            ILogger logger,
            IOverallProgress overallProgress,
            IEventTracker eventTracker,
            IClock clock)
        {
            this._detector = detector;
            this.Logger = logger;
            this.OverallProgress = overallProgress;
            this.EventTracker = eventTracker;
            this.Clock = clock;

            // Re-raises progress events with this engine as sender, so subscribers see the engine
            // rather than the progress object.
            this.OverallProgress.Changed += (sender, args) => this.OverallProgressChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Yields 0 when OverallProgress is null.
        /// </summary>
        public int Progress => (int) (this.OverallProgress?.Percent ?? 0);

        protected ILogger Logger { get; }

        protected IClock Clock { get; }

        protected IOverallProgress OverallProgress { get; }

        protected IEventTracker EventTracker { get; }

        protected virtual void StartOperation()
        {
            this._semaphoreGuard.Set();
            this.OverallProgress.Reset();
        }

        /// <summary>
        /// Runs detection once per package as the store is built, pairing each PackageInfo with its
        /// detected state.
        /// </summary>
        protected StatefulPackageStore DetectPackages(IEnumerable<PackageInfo> packageInfos)
        {
            return new StatefulPackageStore(
                packageInfos.Select(package => new StatefulPackage(package, this._detector.Detect(package.DetectionInfo))));
        }

        protected static void UpdateUninstallerRegistration(IEnumerable<PackageInfo> packages, Action<UninstallerRegistrationInfo> uninstallerRegistrationAction)
        {
            // Only application packages carry uninstaller registration, and packages whose
            // registration info is null are dropped before the action runs.
            packages
                .OfType<ApplicationPackageInfo>()
                .Select(package => package.UninstallerRegistrationInfo)
                .NonNull()
                .ForEach(uninstallerRegistrationAction);
        }

        protected virtual void FinishOperation(EngineOperationFinishedEventArgs args)
        {
            var result = args.EngineOperationResult;
            this.Logger.Info($"Operation {(result == EngineOperationResult.Success ? "succeeded" : $"failed ({result})")}. A restart is {(args.RestartRequired ? "" : "not")} required");

            // Operations are cleared before the guard is released and Finished is raised, so
            // Finished handlers see an empty operation store.
            this.Operations.Clear();
            this._semaphoreGuard.Release();
            this.Finished?.Invoke(this, args);
        }

        protected IEnumerable<TrackingProperty> ProcessResult(OperationFinishedEventArgs args, Func<OperationResult, IEnumerable<TrackingProperty>> processor)
        {
            // Exceptions from the processor are logged and turned into an empty sequence, while a
            // null processor yields null.
            try
            {
                return processor?.Invoke(args.OperationResult);
            }
            catch (Exception exception)
            {
                this.Logger.Error(exception, "Failed to process result");
                return Enumerable.Empty<TrackingProperty>();
            }
        }
    }
}
