// Where the AV product lives and its state, as the AV connector (098), service host and tray read it
// (first commit lacks it). Its folder comes from the managed-products registry entry, like OnlineBackupProductInfo's.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Dalrotia.OE.WinCore
{
    public static class AvProductInfo
    {
        internal const string RegValAntivirus = "Dalrotia Antivirus";

        /// <summary>The install folder (empty when not installed).</summary>
        public static string Path
        {
            get { return OnlineBackupProductInfo.RegistryAccess.GetValue(OnlineBackupProductInfo.RegKeySecureBackup, RegValAntivirus) ?? string.Empty; }
        }

        /// <summary>The product's data folder: its configuration, events and the reboot marker.</summary>
        public static string ConfigurationDirectory
        {
            get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "Antivirus"); }
        }

        public static string ConfigurationFilePath => System.IO.Path.Combine(ConfigurationDirectory, "avconfig.ini");

        public static string EventDatabaseFilePath => System.IO.Path.Combine(ConfigurationDirectory, "avevents.db");

        public static string ControlCenterPath => System.IO.Path.Combine(Path, "avcenter.exe");

        public static bool IsInstalled()
        {
            return Path != string.Empty && File.Exists(ControlCenterPath);
        }

        /// <summary>The product writes this marker while a reboot is pending (AvRestartPendingMonitor watches it).</summary>
        public static bool IsRebootPending()
        {
            return File.Exists(System.IO.Path.Combine(ConfigurationDirectory, "rebootpending.txt"));
        }

        public static bool IsAvUpdateOrUninstallationRunning()
        {
            return Process.GetProcesses().Any(p => p.ProcessName.StartsWith("avupdate", StringComparison.OrdinalIgnoreCase) || p.ProcessName.StartsWith("avuninst", StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Dalrotia.OE.WinCore.Extensions
{
    using System.Collections.Generic;

    public static class ListExtensions
    {
        /// <summary>Runs the action on each item from the last to the first.</summary>
        public static void ReverseForEach<T>(this IList<T> list, Action<T> action)
        {
            for (var i = list.Count - 1; i >= 0; i--) action(list[i]);
        }
    }
}

namespace Dalrotia.OE.WinCore.Extensions
{
    using System.Data.SQLite;

    public static class SQLiteConnectionExtensions
    {
        /// <summary>True when the database has every one of the named tables.</summary>
        public static bool TablesExist(this SQLiteConnection connection, params string[] tableNames)
        {
            foreach (var name in tableNames)
            {
                using (var command = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name", connection))
                {
                    command.Parameters.AddWithValue("@name", name);
                    if (System.Convert.ToInt64(command.ExecuteScalar()) == 0) return false;
                }
            }

            return true;
        }
    }
}

namespace Dalrotia.OE.WinCore.Extensions
{
    public static class FileTimeExtensions
    {
        public static DateTime ToDateTimeUtc(this System.Runtime.InteropServices.ComTypes.FILETIME fileTime)
        {
            return DateTime.FromFileTimeUtc(((long)(uint)fileTime.dwHighDateTime << 32) | (uint)fileTime.dwLowDateTime);
        }
    }
}

namespace Dalrotia.OE.WinCore.Extensions
{
    using System.Threading;

    public static class ActionExtensions
    {
        /// <summary>
        /// A handler that runs the action once after the given delay; calls made while a run is pending join it.
        /// </summary>
        public static Action<TimeSpan> Throttle(this Action action)
        {
            var sync = new object();
            Timer pending = null;
            return delay =>
            {
                lock (sync)
                {
                    if (pending != null) return;
                    pending = new Timer(_ =>
                    {
                        lock (sync)
                        {
                            pending.Dispose();
                            pending = null;
                        }

                        action();
                    }, null, Timeout.Infinite, Timeout.Infinite);
                    pending.Change(delay, Timeout.InfiniteTimeSpan);
                }
            };
        }
    }
}
