/*
 * Runs the registration steps of a repair run as an action service and reports the outcome through
 * Finished. It sets a global uninstaller flag, registers system components for the installed
 * packages, then cleans legacy start menu entries. DryIoc exports the same class under both
 * service interfaces.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Registration;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Services.Registration
{
    [DryIocAttributes.ExportEx(typeof(IRegistrationService))]
    [DryIocAttributes.ExportEx(typeof(IActionService))]
    internal sealed class RegistrationService : IRegistrationService, IActionService
    {
        private readonly IUninstallerRegistrar _uninstallerRegistrar;
        private readonly ISystemComponentHelper _systemComponentHelper;
        private readonly IStartMenuCleaner _startMenuCleaner;
        private readonly IPackagesProvider _packagesProvider;
        private readonly ILogger _logger = LoggerFactory.GetLogger<RegistrationService>();

        public RegistrationService(
            IUninstallerRegistrar uninstallerRegistrar,
            ISystemComponentHelper systemComponentHelper,
            IStartMenuCleaner startMenuCleaner,
            IPackagesProvider packagesProvider)
        {
            _uninstallerRegistrar = uninstallerRegistrar;
            _systemComponentHelper = systemComponentHelper;
            _startMenuCleaner = startMenuCleaner;
            _packagesProvider = packagesProvider;
        }

        public event EventHandler<EngineOperationFinishedEventArgs> Finished;

        public event EventHandler<OverallProgressChangedEventArgs> ProgressChanged;

        public BootstrapperAction Action
        {
            // Fixed value; this service never reports any action but Repair.
            get { return BootstrapperAction.Repair; }
        }

        // Missing from the first commit: registers the uninstall (ARP) entries of the installed packages.
        public void StartAsync()
        {
            // Starts as Success and is switched to Failed only in the catch block.
            var result = EngineOperationResult.Success;
            // The three steps run in order on the calling thread. An exception in any of them
            // skips the steps after it, is logged, and sets the result to Failed instead of
            // propagating.
            try
            {
                _uninstallerRegistrar.SetGlobalUninstallerFlag();
                _systemComponentHelper.RegisterSystemComponents(_packagesProvider.GetInstalled());
                _startMenuCleaner.CleanLegacyDalrotiaEntries();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Registering the uninstall entries failed");
                result = EngineOperationResult.Failed;
            }
            // Raised once on both the success and failure paths. With no subscribers, the
            // null-conditional call raises nothing.
            Finished?.Invoke(this, new EngineOperationFinishedEventArgs(result));
        }
    }
}
