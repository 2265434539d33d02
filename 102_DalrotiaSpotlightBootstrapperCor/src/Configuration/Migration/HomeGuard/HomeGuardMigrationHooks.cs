/*
 * Implements the HomeGuard migration hooks. The migration applies only when the detector reports
 * HomeGuard as installed. On start, it deletes the Windows service named "Dalrotia.HomeGuard".
 * Unlike the connect client contract, there is no completion callback here.
 */
#region

using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.HomeGuard
{
    [ExportEx(typeof(IHomeGuardMigrationHooks), IfAlreadyExported.AppendNotKeyed)]
    public class HomeGuardMigrationHooks : IHomeGuardMigrationHooks
    {
        private readonly IHomeGuardDetector _homeGuardDetector;
        private readonly IWindowsServiceUtils _windowsServiceUtils;

        public HomeGuardMigrationHooks(IHomeGuardDetector homeGuardDetector, IWindowsServiceUtils windowsServiceUtils)
        {
            _homeGuardDetector = homeGuardDetector;
            _windowsServiceUtils = windowsServiceUtils;
        }

        public bool CanExecute()
        {
            return _homeGuardDetector.IsInstalled();
        }

        public void OnStarting()
        {
            _windowsServiceUtils.Delete("Dalrotia.HomeGuard");
        }
    }
}
