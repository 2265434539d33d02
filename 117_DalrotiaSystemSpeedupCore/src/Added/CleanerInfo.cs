// Added: the cleaner descriptions the scheduled tasks (095) and the UI (140) read from GlobalDefinitions.SupportedScanners,
// and the power status the periodic merge scan checks, declared nowhere; written from their callers.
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

        public bool SupportsMode(CleanerInfoSupportedModes mode) => (Modes & mode) == mode;
    }

    public static class PowerApi
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_POWER_STATUS
        {
            public byte ACLineStatus, BatteryFlag, BatteryLifePercent, SystemStatusFlag;
            public int BatteryLifeTime, BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetSystemPowerStatus(out SYSTEM_POWER_STATUS status);

        /// <summary>True when the machine runs on battery (AC line offline).</summary>
        public static bool OnBattery() => GetSystemPowerStatus(out var status) && status.ACLineStatus == 0;
    }
}
