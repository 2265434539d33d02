// The members of BootTimeBackend its methods call and IBootTimeBackend asks for, declared nowhere; the watch-file
// commands the boot watch (BootWatchService) writes; the stage scripts of the ultra boot optimization (HostBootApplyService).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class BootTimeBackend : IBootTimeBackend
    {
        /// <summary>The backend knows no cause of the boot; the boot time service sets Update when a Windows update came just before it.</summary>
        public BootTimeReason GetBootTimeReason() => BootTimeReason.Unknown;

        private void NotifyFeatureUsed(FeatureUsedFeature feature)
        {
            var data = FeatureUsedTracker.GetMixpanelData(feature);
            if (data != null && MixpanelService != null)
                MixpanelService.SendEvent(new MixpanelSendEventArgs(data.EventName, data.EventKey, data.EventValue));
        }

        /// <summary>The start of the OptimizerHost service process; this process's start when it does not run.</summary>
        private DateTime GetOptimizerHostServiceStartTime()
        {
            var process = Process.GetProcessesByName("Dalrotia.OptimizerHost").FirstOrDefault() ?? Process.GetCurrentProcess();
            return process.StartTime;
        }
    }

    /// <summary>The first line of a boot watch list: Add offers the entries below it, Ignore records them as known; any other clears the list.</summary>
    public enum WatchFileCommands
    {
        Add,
        Ignore,
        Clear
    }

    public enum UltraBootOptimizationStage
    {
        PreDefrag,
        PostDefrag,
        Restart
    }

    /// <summary>Runs the stage scripts of the ultra boot optimization ("&lt;module dir&gt;\BootOptimizer\&lt;stage&gt;.cmd") one at a time; a stage without a script does nothing.</summary>
    public static class BootOptimizerScripts
    {
        private static Process _process;
        private static System.Threading.Tasks.Task _task;

        public static bool IsRunning() => _task != null && !_task.IsCompleted;

        public static void Run(UltraBootOptimizationStage stage, Action onFinished) =>
            _task = TaskFactory.Start("BootOptimizerScripts." + stage, () => { ExecuteStage(stage); onFinished?.Invoke(); });

        public static void Cancel()
        {
            try { if (_process != null && !_process.HasExited) _process.Kill(); }
            catch (Exception ex) { Log.Warning(LogModule.BootOptimizer, "BootOptimizerScripts.Cancel: " + ex.Message); }
        }

        public static void ExecuteStage(UltraBootOptimizationStage stage)
        {
            var script = Path.Combine(GlobalFunctions.GetModuleDir(), "BootOptimizer", stage + ".cmd");
            Log.Info(LogModule.BootOptimizer, "BootOptimizerScripts stage " + stage + (File.Exists(script) ? ": " + script : ": no script"));
            if (!File.Exists(script))
                return;
            using (_process = Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + script + "\"") { UseShellExecute = false, CreateNoWindow = true }))
                _process?.WaitForExit();
            _process = null;
        }
    }
}
