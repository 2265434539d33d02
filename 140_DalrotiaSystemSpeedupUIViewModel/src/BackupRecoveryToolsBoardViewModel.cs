/*
 * Backs a board of backup, recovery and repair tools. Each command sends a show-screen analytics
 * event and then starts the same tools executable, with a switch that picks the tool. ToolsArePro
 * asks the license service on every read. Once the container is set, the view model listens for
 * license refresh messages so that bound views read that property again.
 */
using System.Windows.Input;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class BackupRecoveryToolsBoardViewModel : ViewModel2
    {
        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        public object Texts { get { return Container.Resolve<Localization>(); } }

        /// <summary>
        /// True whenever the Tools feature is anything other than Full, so partial or missing
        /// availability both count as pro. Nothing is cached, and each read calls the license
        /// service.
        /// </summary>
        public bool ToolsArePro 
        { 
            get 
            {
                return LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.Tools }).Available
                    != LicenseFeatureAvailable.Full;
            } 
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // Base setup runs first, then the view model subscribes to every settings refresh. The
            // handler below filters the messages by name.
            Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettingsMessage);
        }

        private void OnRefreshSettingsMessage(RefreshSettingsMessage msg)
        {
            // Only license refreshes matter here, because ToolsArePro is the only property that
            // depends on them.
            if(msg.Name == RefreshSettingsMessageName.License)
            {
                // Raises a change notification for ToolsArePro so that bindings call its getter
                // and query the license again. The string must match the property name exactly.
                Update(@"ToolsArePro");
            }
        }

        /// <summary>
        /// GetCommand keys each command by a name equal to its property name. The analytics event
        /// goes out before the launch, so it has already been sent even if the launch throws.
        /// </summary>
        public ICommand BackupOrRestoreRegistryCommand { get { return GetCommand("BackupOrRestoreRegistryCommand", () =>
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools backup restore registry");

            // The switch is the only difference between the commands. All of them start the same
            // executable.
            ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-BackupRestoreRegistry");
        }); } }

        public ICommand MBRBackupOrRestoreCommand { get { return GetCommand("MBRBackupOrRestoreCommand", () =>
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools backup restore MBR");

            ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-MBRBackup");
        }); } }

        public ICommand FileOrFolderBackupCommand { get { return GetCommand("FileOrFolderBackupCommand", () =>
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools backup files or folders");

            ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-WinBackup");
        }); } }

        public ICommand RestoreChangesCommand { get { return GetCommand("RestoreChangesCommand", () =>
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools restore changes");

            ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-RestoreChanges");
        }); } }

        public ICommand FileRecoveryCommand { get { return GetCommand("FileRecoveryCommand", () =>
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools recover files");

            ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-FileRecovery");
        }); } }

        public ICommand SystemRecoveryCommand { get { return GetCommand("SystemRecoveryCommand", () =>
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools system restore");

            ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-SystemRecovery");
        }); } }

        public ICommand RepairNetworkLSPCommand { get { return GetCommand("RepairNetworkLSPCommand", () =>
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, "tools repair network");

            ProcessLauncher.StartAsFromAssemblyLocation("Dalrotia.SystemSpeedUp.Tools.exe", "-NetworkLSP");
        }); } }
    }
}
