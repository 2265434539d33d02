/*
 * Backs the tools board. Each command sends a screen event through MixpanelHelper with a fixed
 * label, then starts the tools executable with a switch that names the tool to open. ToolsArePro
 * asks the license service whether the tools feature is available at all. The view model
 * subscribes to refresh messages once its container has been set, and a license refresh
 * re-evaluates ToolsArePro. Texts hands the view the localization resource resolved from the
 * container.
 */
using Microsoft.Practices.Unity;

using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Common.Services;
using Dalrotia.Optimizer.UI.ViewModels.Workflows.Subworkflows;
using Dalrotia.Optimizer.Core.Common.Library;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class BackupRecoveryToolsBoardViewModel : ViewModel2
    {
        #region Services

        /// <summary>
        /// Injected by the Unity container and used only to send the screen event before each tool
        /// launch.
        /// </summary>
        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        /// <summary>
        /// Injected by the Unity container and queried each time ToolsArePro is read.
        /// </summary>
        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }
        #endregion

        public object Texts
        {
            get
            {
                // Resolved on every read rather than stored, so the view gets whatever the
                // container returns at that moment.
                return Container.Resolve<Resources.Text.Localization>();
            }
        }
        public bool ToolsArePro
        {
            get
            {                
                // True for any availability other than None.
                return LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.Tools }).Available != LicenseFeatureAvailable.None;
            }
        }

        #region Messages

        protected override void OnContainerSet()
        {
            // The subscription is made here, after the base class has handled the container,
            // rather than at construction.
            base.OnContainerSet();

            Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettingsMessage);
        }

        void OnRefreshSettingsMessage(RefreshSettingsMessage msg)
        {
            // Other refresh messages are ignored. Only a license change can alter ToolsArePro, so
            // its name is passed to Update.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                Update("ToolsArePro");
            }
        }

        #endregion
        #region Commands

        /*
         * Backup/Restore
         */
        public System.Windows.Input.ICommand BackupOrRestoreRegistryCommand
        {
            get
            {
                // The label sent first identifies the tool screen opened, and the switch passed to
                // the executable selects the tool. Every command below follows the same two steps
                // with its own label and switch.
                return GetCommand("BackupOrRestoreRegistryCommand", () => 
                {
                    MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools backup restore registry");
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-BackupRestoreRegistry");
                });
            }
        }
        public System.Windows.Input.ICommand MBRBackupOrRestoreCommand
        {
            get
            {
                return GetCommand("MBRBackupOrRestoreCommand", () =>
                {
                    MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools backup restore MBR");
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-MBRBackup");
                });
            }
        }
        public System.Windows.Input.ICommand FileOrFolderBackupCommand
        {
            get
            {
                return GetCommand("FileOrFolderBackupCommand", () =>
                {
                    MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools backup files or folders");
                    // The switch here is -WinBackup, although the command and label speak of file
                    // or folder backup.
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-WinBackup");
                });
            }
        }
        public System.Windows.Input.ICommand RestoreChangesCommand
        {
            get
            {
                return GetCommand("RestoreChangesCommand", () =>
                {
                    MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools restore changes");
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-RestoreChanges");
                });
            }
        }
        /*
         * File /System Recovery
         */
        public System.Windows.Input.ICommand FileRecoveryCommand
        {
            get
            {
                return GetCommand("FileRecoveryCommand", () =>
                {
                    MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools recover files");
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-FileRecovery");
                });
            }
        }
        public System.Windows.Input.ICommand SystemRecoveryCommand
        {
            get
            {
                return GetCommand("SystemRecoveryCommand", () =>
                {
                    MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools system restore");
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-SystemRecovery");
                });
            }
        }
        /*
         * Network repairing
         */
        public System.Windows.Input.ICommand RepairNetworkLSPCommand
        {
            get
            {
                return GetCommand("RepairNetworkLSPCommand", () =>
                {
                    MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools repair network");
                    ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.Optimizer.Tools.exe", "-NetworkLSP");
                });
            }
        }

        #endregion
    }
}
