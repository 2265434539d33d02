// The settings and helpers the sensors, strategies and optimizations read (declared nowhere in the
// first commit). The registry values live under the key the program's crash marker uses (...\Speedup\RTO).
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{
    public static class Constants
    {
        /// <summary>Ends with a backslash: the flag lists are its subkeys (e.g. ...\RTO\UserExcludeList).</summary>
        public const string RegistryBasePath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dalrotia\Speedup\RTO\";

        public static readonly bool LogProcessTree = RegistryHelper.ReadInteger(RegistryBasePath, "LogProcessTree", 0) != 0;
        public static readonly bool LogProcessExceptions = RegistryHelper.ReadInteger(RegistryBasePath, "LogProcessExceptions", 0) != 0;
        /// <summary>Set: sensors and strategies run, but no process is changed.</summary>
        public static readonly bool DoNotOptimize = RegistryHelper.ReadInteger(RegistryBasePath, "DoNotOptimize", 0) != 0;

        public static readonly bool IsWin10 = Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 10;

        public static readonly int CpuCoreCount = Environment.ProcessorCount;
        /// <summary>The share of the whole machine that one core's usage stands for.</summary>
        public static readonly float CpuCorePercent = 1f / CpuCoreCount;
        /// <summary>Affinity is narrowed only on machines with more than two cores, where parked cores let the others boost.</summary>
        public static readonly bool ProcessorSupportsTurbo = CpuCoreCount > 2;

        public static readonly long PageSize = Environment.SystemPageSize;

        public static readonly TimeSpan NoRamTrimIfRecentlyInFg = TimeSpan.FromMinutes(5);
        public static readonly TimeSpan RefreshRamValuesIfOlderThan = TimeSpan.FromSeconds(10);

        /// <summary>System processes that are never changed.</summary>
        public static readonly string[] HardcodedExclusions =
        {
            "System", "Idle", "smss", "csrss", "wininit", "winlogon", "services", "lsass", "dwm", "audiodg",
            "Dalrotia.SystemSpeedup.RealTimeOptimizer"
        };

        /// <summary>Applications that run as a tree of processes: their children follow the foreground process.</summary>
        public static readonly HashSet<string> MultiProcessApplicationWhitelist = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "chrome", "firefox", "msedge", "opera"
        };
    }

    public static class Helper
    {
        /// <summary>A strategy or optimization runs unless the RTO key holds 0 under its type name.</summary>
        public static bool IsTypeEnabled(Type type) => RegistryHelper.ReadInteger(Constants.RegistryBasePath, type.Name, 1) != 0;

        public static void DebugLog(string message) => Dalrotia.Optimizer.Common.Tools.Log.Spam(Dalrotia.Optimizer.Common.Tools.LogModule.RTO, message);
    }
}
