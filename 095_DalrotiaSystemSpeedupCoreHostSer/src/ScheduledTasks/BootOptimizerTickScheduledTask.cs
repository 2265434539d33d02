// The boot optimizer's tick, which the tray (080 TrayIconContext.MigrateBootOptimizer) asks the host for and no
// first-commit file makes; written from that caller and from the older host BootOptimizerService (left out), whose
// boot-time and restarts markers the tray's popups (BootTimeDialogManager, RestartsDialogManager) wait for.
using System;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    /// <summary>
    /// Every minute for the tray's session: once the boot time service reports the system ready with a boot time not
    /// yet signalled, writes "systemready.r" (a scheduled restart series is running) or "systemready.t" (the boot time
    /// popup) in the session folder, holding the boot time in seconds.
    /// </summary>
    public class BootOptimizerTickScheduledTask : ScheduledTaskBase
    {
        private DateTime _lastSignalled = DateTime.MinValue;

        [Dependency]
        public IUnityContainer Container { get; set; }

        public override void Start()
        {
            var bootTime = Container.Resolve<IBootTimeServiceHost>();
            if (bootTime.GetSystemState().State != BootTimeSystemState.Ready)
            {
                return;
            }

            var history = bootTime.GetHistory(new BootTimeGetHistoryArgs { NumOfLastItems = 1 });
            if (history.Items == null || history.Items.Count == 0 || history.Items[0].Date <= _lastSignalled)
            {
                return;
            }

            _lastSignalled = history.Items[0].Date;
            var restartsLeft = RegistryHelper.ReadInteger(Path.Combine(GlobalDefinitions.SpeedupRegKey, SettingsSections.BootOptimizer), BootOptimizerKeys.RestartsLeft, -1);
            Directory.CreateDirectory(UserModeHelper.FullSessionDir);
            File.WriteAllText(Path.Combine(UserModeHelper.FullSessionDir, restartsLeft > 0 ? "systemready.r" : "systemready.t"), history.Items[0].Duration.ToString());
            Log.Info(LogModule.Scheduler, "Boot optimizer tick: boot time " + history.Items[0].Duration + " signalled to session " + SessionId);
        }

        public override void Stop()
        {
        }

        public override bool IsRunning()
        {
            return false;
        }
    }
}
