/*
 * Migration hook for the "updater" package. Before the operation it deletes the
 * DalrotiaUpdaterService Windows service, enables IntegratedOpswatSdk and runs the SoftwareUpdater
 * settings migration, which checks its own preconditions.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.SoftwareUpdater
{
    [ExportEx(typeof(IMigrationHooks))]
    internal class SoftwareUpdaterMigrationHooks : IMigrationHooks
    {
        private readonly IFeature _feature;
        private readonly IWindowsServiceUtils _windowsServiceUtils;
        private readonly ISoftwareUpdaterSettingsMigration _settingsMigration;

        public SoftwareUpdaterMigrationHooks(
            IFeature feature,
            IWindowsServiceUtils windowsServiceUtils,
            ISoftwareUpdaterSettingsMigration settingsMigration
        )
        {
            _feature = feature;
            _windowsServiceUtils = windowsServiceUtils;
            _settingsMigration = settingsMigration;
        }

        public string PackageId => "updater";

        public bool CanExecute()
        {
            // Runs when the IntegratedOpswatSdk feature is off, or, with the feature already on,
            // while the legacy auto-update setting still awaits migration; the settings check is
            // skipped when the feature is off.
            return !_feature.IsEnabled("IntegratedOpswatSdk", false) || _settingsMigration.CanExecute();
        }

        public EngineOperationResult? OnStarting()
        {
            _windowsServiceUtils.Delete("DalrotiaUpdaterService");
            _feature.Enable("IntegratedOpswatSdk");
            _settingsMigration.Run();
            return null;
        }

        public void OnCompleted()
        {
        }
    }
}
