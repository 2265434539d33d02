// The cleaner descriptions the scheduled tasks (095) and the UI (140) read from GlobalDefinitions.SupportedScanners,
// and the power calls the periodic merge scan, the power scheme backend and the utils service (095) make, declared nowhere; written from their callers.
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    [Flags]
    public enum CleanerInfoSupportedModes
    {
        None = 0, Scanner = 1, Cleaner = 2, Clean = 4, Optimize = 8,
    }

    /// <summary>A cleaner the host runs a scanner (and a repair) for, named by its CleanerName.</summary>
    public class CleanerInfoItem
    {
        public string Name { get; set; }

        public CleanerInfoSupportedModes Modes { get; set; }

        // used by the UI's scanner rows (140): the statistics text format ({0} checked size, {1} total size, {2} checked count, {3} total count) and the tick a cleaner starts with
        public string IssuesFormat { get; set; }

        public bool DefaultChecked { get; set; }

        public bool SupportsMode(CleanerInfoSupportedModes mode) => (Modes & mode) == mode;
    }

    public static class PowerApi
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct SystemPowerStatus
        {
            public byte flgACLineStatus, flgBattery, BatteryLifePercent, SystemStatusFlag;
            public int BatteryLifeTime, BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetSystemPowerStatus(out SystemPowerStatus status);

        // The active power overlay (the battery slider's scheme), powrprof's own exports.
        [DllImport("powrprof.dll")]
        public static extern uint PowerGetActualOverlayScheme(ref Guid overlayScheme);

        [DllImport("powrprof.dll")]
        public static extern uint PowerSetActiveOverlayScheme(ref Guid overlayScheme);

        /// <summary>True when the machine runs on battery (AC line offline).</summary>
        public static bool OnBattery() => GetSystemPowerStatus(out var status) && status.flgACLineStatus == 0;

        public static void Reboot() => SystemShutdown.Start(ShutdownMode.Restart);

        public static void Shutdown() => SystemShutdown.Start(ShutdownMode.Shutdown);
    }
}
