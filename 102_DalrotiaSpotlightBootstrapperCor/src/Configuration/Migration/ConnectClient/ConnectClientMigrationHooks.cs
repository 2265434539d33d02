/*
 * Migration hook for the "connect" package that runs only when the Connect client detector reports
 * an installation. OnStarting deletes the Dalrotia.ServiceHost Windows service, imports the legacy
 * token and bundle id, deletes the AV data settings and enables the IntegratedBackendCommunication
 * feature. It then moves the machine id registry value to a backup name and returns null so the
 * operation continues. OnCompleted moves the value back under its original name and then applies
 * the client footprint, so the two hooks bracket the deployment and share that common registry
 * value.
 */
using IConnectClientSettingsHelper = Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.IConnectClientSettingsHelper;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Common;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient
{
    [ExportEx(typeof(IMigrationHooks))]
    public class ConnectClientMigrationHooks : IMigrationHooks
    {
        /// <summary>
        /// Registry value names in the common Dalrotia registry; OnStarting renames the first to
        /// the second, and OnCompleted renames it back.
        /// </summary>
        private const string MachineIdValueName = "machine";
        private const string MachineIdBackupValueName = "machineBackup";
        
        private readonly IConnectClientDetector _connectClientDetector;
        private readonly IConnectClientSettingsHelper _connectClientSettingsHelper;
        private readonly IConnectClientFootprint _connectClientFootprint;
        private readonly IFeature _feature;
        private readonly IWindowsServiceUtils _windowsServiceUtils;
        private readonly IConnectClientSettingsImporter _connectClientSettingsImporter;
        private readonly ICommonDalrotiaRegistry _commonDalrotiaRegistry;

        public string PackageId => "connect";

        public ConnectClientMigrationHooks(
            IConnectClientDetector connectClientDetector,
            IConnectClientSettingsHelper connectClientSettingsHelper,
            IConnectClientFootprint connectClientFootprint,
            IFeature feature,
            IWindowsServiceUtils windowsServiceUtils,
            IConnectClientSettingsImporter connectClientSettingsImporter,
            ICommonDalrotiaRegistry commonDalrotiaRegistry)
        {
            _connectClientDetector = connectClientDetector;
            _connectClientSettingsHelper = connectClientSettingsHelper;
            _connectClientFootprint = connectClientFootprint;
            _feature = feature;
            _windowsServiceUtils = windowsServiceUtils;
            _connectClientSettingsImporter = connectClientSettingsImporter;
            _commonDalrotiaRegistry = commonDalrotiaRegistry;
        }

        public bool CanExecute()
        {
            return _connectClientDetector.IsInstalled();
        }

        public EngineOperationResult? OnStarting()
        {
            _windowsServiceUtils.Delete("Dalrotia.ServiceHost");
            _connectClientSettingsImporter.RunImport();
            _connectClientSettingsHelper.DeleteAvDataSettings();
            _feature.Enable("IntegratedBackendCommunication");
            _commonDalrotiaRegistry.RenameValue(MachineIdValueName, MachineIdBackupValueName);

            // Null means no failure result, so the caller's operation proceeds.
            return null;
        }

        public void OnCompleted()
        {
            // Reverses the rename made in OnStarting before the footprint is applied, restoring
            // the value under its original name.
            _commonDalrotiaRegistry.RenameValue(MachineIdBackupValueName, MachineIdValueName);
            _connectClientFootprint.Apply();
        }
    }
}
