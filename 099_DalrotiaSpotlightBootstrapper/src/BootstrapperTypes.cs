// The bootstrapper's start, its action-service contracts and the install, uninstall and
// repair services over the engine; the first commit calls these but does not declare them.
using System;
using System.Collections.Generic;
using ProgressChangedEventArgs = System.ComponentModel.ProgressChangedEventArgs;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Services;
using Dalrotia.Spotlight.Bootstrapper.Services.Uninstallation;
using DryIoc;
using DryIocAttributes;
using ExportEx = DryIocAttributes.ExportExAttribute;
using IContainer = DryIoc.IContainer;
using IPackagesProvider = Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders.IPackagesProvider;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    /// <summary>The process exit codes of the bootstrapper.</summary>
    public enum ExitCode
    {
        /// <summary>
        /// Main casts these values straight to the process exit code. 8 and 9 are not assigned, so
        /// a caller must compare against these numbers and not against the enum's order.
        /// </summary>
        Success = 0, Failure = 1, Cancel = 2, RestartRequired = 3, RestartInitiated = 4, RestartInitiatedNoResume = 5,
        AlreadyInstalled = 6, SelfUpdateInitiated = 7, NotSupportedOs = 10, AnotherSecurityAppInstalled = 11, NotEnoughFreeSpace = 12,
        NotSupportedCountry = 13, SecurityProtocolNotInstalled = 14, NoInternetConnection = 15, SignatureVerificationFailed = 16
    }

    public interface IStopwatch
    {
        TimeSpan Elapsed { get; }
        bool IsRunning { get; }
        void Start();
        void Stop();
        void Reset();
        void Restart();
    }

    public interface IDefaultBrowserLauncher
    {
        bool Open(Uri uri);
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Flows
{
    public enum InstallationState { NotStarted, Running, Cancelled, Successful, Error }

    public interface IActionValidator
    {
        ExitCode VerifyAction();
    }

    public interface IInstallationState
    {
        InstallationState State { get; }
        bool IsFinished { get; }
        void Resume();
        void Retry();
        void Complete();
    }

    public interface IInstallationFlow
    {
        void Start();
        void Cancel();
        void Resume();
        void Retry();
        void Complete();
    }

    public interface IInstallationFlowHooks
    {
        void OnStart();
        void OnComplete(EngineOperationFinishedEventArgs args);
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Services
{
    /// <summary>One bootstrapper action (install, uninstall, update, ...) run in the background.</summary>
    public interface IActionService
    {
        event EventHandler<EngineOperationFinishedEventArgs> Finished;
        event EventHandler<OverallProgressChangedEventArgs> ProgressChanged;
        BootstrapperAction Action { get; }
        void StartAsync();
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Services.Installation
{
    public interface IInstallService : IActionService
    {
        void Cancel();
        void RetryAsync();
    }

    /// <summary>Installs the deployment's packages with the engine (which verifies, downloads or takes bundled installers, checks signatures and runs them).</summary>
    [ExportEx(typeof(IInstallService))]
    [ExportEx(typeof(IActionService))]
    internal sealed class InstallService : ActionServiceBase, IInstallService
    {
        private readonly IInstallationEngine _engine;
        private readonly IDeploymentInfoCreator _deploymentInfoCreator;

        public InstallService(IInstallationEngine engine, IDeploymentInfoCreator deploymentInfoCreator, IOperationContext operationContext,
            ITaskRunner taskRunner, IEventTracker eventTracker)
            : base(operationContext, taskRunner, eventTracker, BootstrapperAction.Install, OperationType.Install)
        {
            _engine = engine;
            _deploymentInfoCreator = deploymentInfoCreator;
        }

        /// <summary>
        /// Cancelling goes straight to the engine. The action still ends through the engine's
        /// Finished event, which EngineRun forwards, so callers wait for Finished as usual.
        /// </summary>
        public void Cancel() => _engine.CancelDeploy();

        /// <summary>
        /// A retry is a full new start. The base class runs Start again, and Start builds a fresh
        /// deployment info and subscribes to the engine again.
        /// </summary>
        public void RetryAsync() => StartAsync();

        /// <summary>
        /// The deployment info is built inside the start delegate and not beforehand, so an
        /// exception while building the package list lands in EngineRun's catch and ends the action
        /// as an error instead of escaping.
        /// </summary>
        protected override void Start() =>
            EngineRun.Run(_engine, e => OnProgressChanged(e), e => OnFinishedChanged(e), () => _engine.Deploy(_deploymentInfoCreator.CreateDeploymentInfo().PackageInfos));
    }

    internal static class EngineRun
    {
        /// <summary>Forwards the engine's progress and its one Finished event, then unsubscribes.</summary>
        public static void Run(IEngine engine, Action<OverallProgressChangedEventArgs> progress, Action<EngineOperationFinishedEventArgs> finished, Action start)
        {
            // The progress handler is kept in a variable so the same delegate instance can be
            // removed later; a fresh lambda would not match on unsubscribe.
            EventHandler<OverallProgressChangedEventArgs> onProgress = (s, e) => progress(e);
            // The handler is declared as null first so that its own body can refer to it and
            // remove itself; C# does not let a lambda read its variable in the same declaration.
            EventHandler<EngineOperationFinishedEventArgs> onFinished = null;
            onFinished = (s, e) =>
            {
                engine.OverallProgressChanged -= onProgress;
                engine.Finished -= onFinished;
                finished(e);
            };
            // Both handlers are attached before start runs, so events the engine raises
            // synchronously inside Deploy, Uninstall or Repair are not lost.
            engine.OverallProgressChanged += onProgress;
            engine.Finished += onFinished;
            try
            {
                start();
            }
            catch (Exception e)
            {
                // A failure before the engine runs (building the package list) ends the action as an error.
                LoggerFactory.GetLogger<IEngine>().Error(e, "The action failed before the engine finished");
                // The handler is invoked by hand, so the catch path also removes both
                // subscriptions and calls the finished callback once with Error.
                onFinished(engine, new EngineOperationFinishedEventArgs(EngineOperationResult.Error));
            }
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Services.Uninstallation
{
    public interface IPostUninstallAction
    {
        void Execute(EngineOperationResult operationResult);
    }

    public interface IUninstallService : IActionService { }

    /// <summary>Uninstalls the installed packages, then runs the post-uninstall cleanup actions.</summary>
    [ExportEx(typeof(IUninstallService))]
    [ExportEx(typeof(IActionService))]
    internal sealed class UninstallService : ActionServiceBase, IUninstallService
    {
        private readonly IUninstallationEngine _engine;
        private readonly IPackagesProvider _packagesProvider;
        private readonly IList<IPostUninstallAction> _postUninstallActions;

        public UninstallService(IUninstallationEngine engine, IPackagesProvider packagesProvider, IList<IPostUninstallAction> postUninstallActions,
            IOperationContext operationContext, ITaskRunner taskRunner, IEventTracker eventTracker)
            : base(operationContext, taskRunner, eventTracker, BootstrapperAction.Uninstall, OperationType.Uninstall)
        {
            _engine = engine;
            _packagesProvider = packagesProvider;
            _postUninstallActions = postUninstallActions;
        }

        /// <summary>
        /// The post-uninstall actions run in list order and before Finished is raised. Each one
        /// receives the engine result whether the uninstall succeeded or not. The packages
        /// uninstalled are those detected as installed among all known packages, not only the ones
        /// the current deployment filter allows.
        /// </summary>
        protected override void Start() =>
            Installation.EngineRun.Run(_engine, e => OnProgressChanged(e), e =>
            {
                foreach (var action in _postUninstallActions)
                    action.Execute(e.EngineOperationResult);
                OnFinishedChanged(e);
            }, () => _engine.Uninstall(_packagesProvider.GetInstalled()));
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Services.Repair
{
    public interface IRepairService : IActionService { }

    public interface IRepairHooks
    {
        void OnRepairCompleted(EngineOperationFinishedEventArgs args);
    }

    /// <summary>
    /// What runs after a repair (or an update, which repairs the outdated packages): the restart flag set before the
    /// deployment stays only when this run needs a restart, as after an install (InstallationFlowHooks).
    /// </summary>
    [ExportEx(typeof(IRepairHooks))]
    internal sealed class RepairHooks : IRepairHooks
    {
        private readonly IRestartStateHelper _restartStateHelper;
        private readonly ILogger _logger = LoggerFactory.GetLogger<RepairHooks>();

        public RepairHooks(IRestartStateHelper restartStateHelper) { _restartStateHelper = restartStateHelper; }

        public void OnRepairCompleted(EngineOperationFinishedEventArgs args)
        {
            _logger.Info($"Repair result: {args.EngineOperationResult}, restart required: {args.RestartRequired}");
            // The restart flag is cleared only when this run does not need a restart. A run that
            // needs one leaves the flag set before the deployment in place.
            if (!args.RestartRequired)
                _restartStateHelper.ResetRestartRequiredState();
        }
    }

    /// <summary>Repairs the bundle: the engine uninstalls and reinstalls each package as its repair type says.</summary>
    [ExportEx(typeof(IRepairService))]
    [ExportEx(typeof(IActionService))]
    internal sealed class RepairService : ActionServiceBase, IRepairService
    {
        private readonly IRepairEngine _engine;
        private readonly IRepairPackagesProvider _packagesProvider;
        private readonly IRepairHooks _repairHooks;

        public RepairService(IRepairEngine engine, IRepairPackagesProvider packagesProvider, IRepairHooks repairHooks, IOperationContext operationContext,
            ITaskRunner taskRunner, IEventTracker eventTracker)
            : base(operationContext, taskRunner, eventTracker, BootstrapperAction.Repair, OperationType.Repair)
        {
            _engine = engine;
            _packagesProvider = packagesProvider;
            _repairHooks = repairHooks;
        }

        /// <summary>
        /// The repair hooks run before Finished is forwarded, so the restart state is settled by
        /// the time a listener reads the result.
        /// </summary>
        protected override void Start() =>
            Installation.EngineRun.Run(_engine, e => OnProgressChanged(e), e =>
            {
                _repairHooks.OnRepairCompleted(e);
                OnFinishedChanged(e);
            }, () => _engine.Repair(_packagesProvider.GetPackagesToRepair()));
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Services.Migration
{
    public interface IMigrationService : IActionService
    {
        bool ShouldPerformMigration();
    }

    /// <summary>
    /// Migrates older products (Connect client, HomeGuard, legacy antivirus, standalone updater): each migration hook
    /// that can run prepares its product (OnStarting), the engine then deploys the bundle (its checks skip the country
    /// for this action), and after a successful deployment each hook finishes (OnCompleted). A hook's non-null
    /// OnStarting result ends the migration.
    /// </summary>
    [ExportEx(typeof(IMigrationService))]
    [ExportEx(typeof(IActionService))]
    internal sealed class MigrationService : ActionServiceBase, IMigrationService
    {
        private readonly IInstallationEngine _engine;
        private readonly IPackagesProvider _packagesProvider;
        private readonly IEnumerable<Core.Configuration.Migration.IMigrationHooks> _hooks;

        public MigrationService(IInstallationEngine engine, IPackagesProvider packagesProvider, IEnumerable<Core.Configuration.Migration.IMigrationHooks> hooks,
            IOperationContext operationContext, ITaskRunner taskRunner, IEventTracker eventTracker)
            : base(operationContext, taskRunner, eventTracker, BootstrapperAction.PerformMigration, OperationType.Migrate)
        {
            _engine = engine;
            _packagesProvider = packagesProvider;
            _hooks = hooks;
        }

        /// <summary>
        /// Any stops at the first hook whose CanExecute is true, so later hooks are not queried.
        /// </summary>
        public bool ShouldPerformMigration() => _hooks.Any(h => h.CanExecute());

        protected override void Start()
        {
            List<Core.Configuration.Migration.IMigrationHooks> hooks;
            try
            {
                // CanExecute is evaluated once and the result is copied to a list. The hooks
                // prepared here are exactly the ones completed after the deployment, even if a
                // hook's CanExecute would answer differently later.
                hooks = _hooks.Where(h => h.CanExecute()).ToList();
                foreach (var hook in hooks)
                {
                    var result = hook.OnStarting();
                    // The first hook that returns a result ends the whole migration. Hooks after
                    // it are never prepared, and hooks already prepared before it do not get
                    // OnCompleted.
                    if (result != null)
                    {
                        // The hook's own result is reported with no restart needed and with the
                        // hook's package id, so the caller can see which product stopped the
                        // migration.
                        OnFinishedChanged(new EngineOperationFinishedEventArgs(result.Value, false, hook.PackageId));
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from CanExecute or OnStarting becomes an Error result instead of
                // escaping the background start.
                LoggerFactory.GetLogger<MigrationService>().Error(e, "Preparing the migration failed");
                OnFinishedChanged(new EngineOperationFinishedEventArgs(EngineOperationResult.Error));
                return;
            }
            // With no hook able to run, nothing is deployed and the action reports success
            // straight away.
            if (hooks.Count == 0)
            {
                OnFinishedChanged(new EngineOperationFinishedEventArgs(EngineOperationResult.Success));
                return;
            }
            // OnCompleted is called only when the engine's result equals Success; any other result
            // skips every hook and is only forwarded.
            Installation.EngineRun.Run(_engine, e => OnProgressChanged(e), e =>
            {
                if (e.EngineOperationResult == EngineOperationResult.Success)
                    hooks.ForEach(h => h.OnCompleted());
                OnFinishedChanged(e);
            }, () => _engine.Deploy(_packagesProvider.GetApplicableForDeployment()));
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Services.AvirastMigration
{
    public interface IAvirastMigrationService : IActionService { }
}

namespace Dalrotia.Spotlight.Bootstrapper.Services.Rollback
{
    internal interface IRollbackService
    {
        Bootstrapper.Reactive.IObservable<Progress> RollbackAsync();
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Services.Registration
{
    public interface IRegistrationService : IActionService { }
}

namespace Dalrotia.Spotlight.Bootstrapper.Services.SelfUpdate
{
    public enum SelfUpdateResult { NotSupported, UpToDate, UpdateAvailable, UpdateError }

    public interface ISelfUpdateService
    {
        event EventHandler<SelfUpdateFinishedEventArgs> OnSelfUpdateFinished;
        event EventHandler<SelfUpdateProgressChangedEventArgs> OnSelfUpdateProgressChanged;
        void CheckForUpdatesAsync();
    }

    public interface ISelfUpdater
    {
        event EventHandler<ProgressChangedEventArgs> OnProgressChanged;
        bool GetUpdate(FileInfo updateFile);
    }

    public interface ISelfUpdateSupportedProvider
    {
        bool IsSupported();
    }

    public interface IBootstrapperReadyIndicator
    {
        int SleepDelay { get; set; }
        bool WaitReady(TimeSpan timeout);
    }

    public interface IApplicationStarter
    {
        bool Restart(FileInfo newApplication);
    }
}

namespace Dalrotia.Spotlight.Bootstrapper
{
    /// <summary>
    /// The start: reads the command line (Key=Value, see ProgramOptionsFactory), loads the exports of the
    /// bootstrapper's assemblies and runs the flow the options choose: the wizard (UiFlow) for the default,
    /// install and repair actions when not silent, else Run here, which checks the action and runs its service
    /// without a window. "FallbackUpdater=true" runs as the Windows service that the fallback updater registers.
    /// </summary>
    public static class Program
    {
        private static readonly ILogger Logger = LoggerFactory.GetLogger<object>();

        [STAThread]
        public static int Main(string[] args)
        {
            // The argument must match the whole text, ignoring case. "fallbackupdater=TRUE"
            // counts, but a value with extra spaces does not.
            if (args.Any(a => a.Equals("FallbackUpdater=true", StringComparison.OrdinalIgnoreCase)))
            {
                // ServiceBase.Run blocks until the service stops, so 0 is returned only after the
                // service has ended; its real result is in the service's own ExitCode.
                ServiceBase.Run(new FallbackUpdaterService());
                return 0;
            }
            // In every other case the container picks the flow for the options, and that flow's
            // ExitCode becomes the process exit code.
            return (int)DiContainer.Initialize().ResolveFlow().Run();
        }

        public static ExitCode Run(IContainer container)
        {
            // This is set first so that translations are resolved from this container in
            // everything that follows.
            Translation.LanguageProvider.Container = container;
            var options = container.Resolve<IProgramOptions>();
            Logger.Info($"Action {options.Action}, silent {options.Silent}");
            // A validator verdict other than Success, for example NotSupportedOs (10), is returned
            // as the exit code and no service is started.
            var verdict = container.Resolve<IActionValidator>().VerifyAction();
            if (verdict != ExitCode.Success)
                return verdict;

            // The wizard's actions, run silently, are the install and the repair.
            var action = options.Action == BootstrapperAction.Default || options.Action == BootstrapperAction.BeginInstall ? BootstrapperAction.Install
                : options.Action == BootstrapperAction.BeginRepair ? BootstrapperAction.Repair : options.Action;
            // The actions with a service of their own resolve only that one; the others are looked up among all action services.
            var own = action == BootstrapperAction.Install ? typeof(Services.Installation.IInstallService)
                : action == BootstrapperAction.Uninstall ? typeof(IUninstallService)
                : action == BootstrapperAction.RegisterUninstaller ? typeof(Services.Registration.IRegistrationService)
                : action == BootstrapperAction.Repair ? typeof(Services.Repair.IRepairService) : null;
            // By this point Default and BeginInstall have become Install and BeginRepair has
            // become Repair, so those resolve their own service. An action such as Update takes
            // the first registered action service whose Action equals it, or null if none does.
            var service = own != null ? (IActionService)container.Resolve(own)
                : container.Resolve<IEnumerable<IActionService>>().FirstOrDefault(s => s.Action == action);
            if (service == null)
            {
                Logger.Error($"No service runs the action {action}");
                return ExitCode.Failure;
            }

            // The action runs in the background and raises Finished once, so this thread blocks on
            // the event until then. The wait has no timeout.
            EngineOperationFinishedEventArgs result = null;
            using (var finished = new ManualResetEventSlim())
            {
                // The handler is attached before StartAsync, so a Finished event raised during the
                // start itself is still caught.
                service.Finished += (s, e) => { result = e; finished.Set(); };
                service.StartAsync();
                finished.Wait();
            }
            Logger.Info($"Action {action} finished: {result.EngineOperationResult}, verification {result.VerificationResult}, restart {result.RestartRequired}");
            // VerificationError is mapped through ExitCodeMap using the verification result. A
            // Successful run with RestartRequired true gives RestartRequired (3), and without it
            // Success (0). UserCancelled gives Cancel (2), and any other result gives Failure (1).
            return result.EngineOperationResult == EngineOperationResult.VerificationError ? ExitCodeMap.For(result.VerificationResult)
                : result.EngineOperationResult == EngineOperationResult.Successful ? (result.RestartRequired ? ExitCode.RestartRequired : ExitCode.Success)
                : result.EngineOperationResult == EngineOperationResult.UserCancelled ? ExitCode.Cancel : ExitCode.Failure;
        }
    }

    /// <summary>"Fallback Updater": the service registered by Core FallbackUpdater; each start runs the update action once.</summary>
    internal sealed class FallbackUpdaterService : ServiceBase
    {
        /// <summary>
        /// The name must equal the one the service was registered under, or the service manager
        /// will not accept this process for it.
        /// </summary>
        public FallbackUpdaterService() { ServiceName = "Fallback Updater"; }

        /// <summary>
        /// OnStart has to return quickly to the service manager, so the action runs on a background
        /// thread and the service stops itself when the action finishes.
        /// </summary>
        protected override void OnStart(string[] args) =>
            new Thread(() =>
            {
                // Each start builds its own container. The options are then forced to the Update
                // action, which needs the resolved options to be the concrete ProgramOptions type,
                // whatever the command line said.
                var container = DiContainer.Initialize();
                ((ProgramOptions)container.Resolve<IProgramOptions>()).Action = BootstrapperAction.Update;
                // The action's exit code becomes the service's exit code, which the service
                // manager sees after Stop.
                ExitCode = (int)Program.Run(container);
                Stop();
            }) { IsBackground = true }.Start();
    }
}
