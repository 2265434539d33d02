/*
 * Migration hook for the "homeguard" package that applies only when the HomeGuard detector reports
 * an installation. Before the operation it deletes the Dalrotia.HomeGuard Windows service and
 * returns null so the operation continues. It has nothing to do on completion.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration
{
    [ExportEx(typeof(IMigrationHooks))]
    public class HomeGuardMigrationHooks : IMigrationHooks
    {
        private readonly IHomeGuardDetector _homeGuardDetector;
        private readonly IWindowsServiceUtils _windowsServiceUtils;

        public HomeGuardMigrationHooks(IHomeGuardDetector homeGuardDetector,
            IWindowsServiceUtils windowsServiceUtils)
        {
            _homeGuardDetector = homeGuardDetector;
            _windowsServiceUtils = windowsServiceUtils;
        }

        public string PackageId => "homeguard";

        public bool CanExecute()
        {
            return _homeGuardDetector.IsInstalled();
        }

        public EngineOperationResult? OnStarting()
        {
            _windowsServiceUtils.Delete("Dalrotia.HomeGuard");
            return null;
        }

        /// <summary>
        /// Empty; all of this hook's work happens in OnStarting.
        /// </summary>
        public void OnCompleted()
        {
        }
    }
}
