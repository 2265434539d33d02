/*
 * Carries the legacy SoftwareUpdater auto-update mode into the AutoUpdateState value of the
 * SoftwareUpdater registry section. It acts only when that value does not exist yet and the legacy
 * settings file yields a mode, so an existing value is never overwritten.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.SoftwareUpdater
{
    [ExportEx(typeof(ISoftwareUpdaterSettingsMigration))]
    internal class SoftwareUpdaterSettingsMigration : ISoftwareUpdaterSettingsMigration
    {
        private const string SoftwareUpdaterSection = "SoftwareUpdater";
        private const string AutoUpdateStateValue = "AutoUpdateState";

        private readonly IDalrotiaSecurityRegistry _registry;
        private readonly ILegacySettings _legacySettings;
        private readonly ILogger _logger = LoggerFactory.GetLogger<SoftwareUpdaterSettingsMigration>();

        public SoftwareUpdaterSettingsMigration(IDalrotiaSecurityRegistry registry, ILegacySettings legacySettings)
        {
            _registry = registry;
            _legacySettings = legacySettings;
        }

        public bool CanExecute()
        {
            return !_registry.Exists(SoftwareUpdaterSection, AutoUpdateStateValue) &&
                   _legacySettings.GetAutoUpdateMode() != null;
        }

        public void Run()
        {
            // Run repeats the checks itself, so callers may invoke it unconditionally, as the
            // updater hook does.
            if (!CanExecute())
            {
                return;
            }

            _logger.Info("Starting legacy SoftwareUpdater settings migration");

            // Reads the legacy file again, separately from the read done in CanExecute.
            var legacyAutoUpdateMode = _legacySettings.GetAutoUpdateMode();
            _logger.Info($"Legacy SoftwareUpdater auto update mode is {legacyAutoUpdateMode}");

            // Only mode All maps to Enabled, and every other mode maps to Disabled; the enum name,
            // "Enabled" or "Disabled", is the value written.
            var autoUpdateState = legacyAutoUpdateMode == ProductAutoUpdateMode.All
                ? AutoUpdateState.Enabled
                : AutoUpdateState.Disabled;

            _registry.Write(SoftwareUpdaterSection, AutoUpdateStateValue, autoUpdateState.ToString());
            _logger.Info($"Successfully written SoftwareUpdater auto-update mode: {autoUpdateState}");
        }

        private enum AutoUpdateState
        {
            Disabled,
            Enabled
        }
    }
}
