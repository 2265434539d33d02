// The two minutely tasks Program starts and no first-commit file declares, in the form of the other
// tasks here (OnWatchTask): each hands the job to the host code the container holds.
using System;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Maintenance.Tasks
{
    /// <summary>
    /// Ends silent mode once its period (the host's DisableSilentMode task: SilentModeOff) has passed since
    /// this task first saw it switched on; the start is kept in the value SilentModeSince.
    /// </summary>
    public static class DisableSilentModeTask
    {
        public static void MinutelyTrigger(IUnityContainer container)
        {
            var key = Path.Combine(GlobalDefinitions.SpeedupRegKey, SettingsSections.UserInterface);
            if (RegistryHelper.ReadInteger(key, "SilentMode", Defaults.SilentMode) == 0)
            {
                if (RegistryHelper.ValueExists(key, "SilentModeSince")) RegistryHelper.DeleteValue(key, "SilentModeSince");
                return;
            }

            var task = new DisableSilentModeScheduledTask();
            var since = RegistryHelper.ReadQWord(key, "SilentModeSince", 0);
            if (since == 0)
            {
                RegistryHelper.WriteString(key, "SilentModeSince", DateTime.Now.Ticks.ToString());
                return;
            }

            // The task's first run lies its period after now: the period has passed when now - period >= since.
            if (DateTime.Now.Ticks - (task.FirstRunDateTime - DateTime.Now).Ticks < since) return;
            Log.Info(LogModule.Maintenance, "Disabling silent mode", false);
            task.Start();
            RegistryHelper.DeleteValue(key, "SilentModeSince");
        }
    }

    public static class BootWatchTask
    {
        public static void MinutelyTrigger(IUnityContainer container)
        {
            if (!container.IsRegistered<IBootWatchServiceHost>())
            {
                Log.Error(LogModule.Speedup, "BootWatch service is not registered");
                return;
            }

            int sessionId = GlobalFunctions.DetectCurrentUserSessionId();
            Log.Info(LogModule.Speedup, string.Format("Performing boot watch for session {0}", sessionId), false);
            container.Resolve<IBootWatchServiceHost>().Run(sessionId);
        }
    }
}
