// The boot-time helper and the boot event reader the service (076) and the host's boot time backend and service
// (095) call, declared nowhere; written from their callers. The test shortcuts are the startup-folder entries that measure the boot
// (their creator, BootOptimizerService, is left out of the build); no first-commit file names them, so the name is set here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public static class BootTimeHelper
    {
        public const string TestShortcutName = GlobalDefinitions.ProductName + "BootTime.lnk";

        /// <summary>When the host service started in this boot; the boot time counts from the system start to it.</summary>
        public static DateTime ServiceStartTime { get; set; }

        /// <summary>Calls back, in the background, with the seconds waited until the processes' CPU load has stayed
        /// below 10% for 5 s; with 0 when that does not happen within the timeout.</summary>
        public static void ExecuteOnIdle(Action<uint> callback, int timeoutSeconds) => TaskFactory.Start("BootTimeHelper.ExecuteOnIdle", () =>
        {
            var watch = Stopwatch.StartNew();
            int idleSeconds = 0;
            var last = TotalProcessorTime();
            while (watch.Elapsed.TotalSeconds < timeoutSeconds)
            {
                Thread.Sleep(1000);
                var now = TotalProcessorTime();
                idleSeconds = (now - last).TotalMilliseconds < 100 * Environment.ProcessorCount ? idleSeconds + 1 : 0;
                last = now;
                if (idleSeconds >= 5)
                {
                    callback((uint)Math.Max(1, watch.Elapsed.TotalSeconds - idleSeconds));
                    return;
                }
            }
            callback(0);
        });

        private static TimeSpan TotalProcessorTime()
        {
            var total = TimeSpan.Zero;
            foreach (var process in Process.GetProcesses())
                try { total += process.TotalProcessorTime; } catch (Exception) { } finally { process.Dispose(); }
            return total;
        }

        /// <summary>Seconds from the system start to the service start plus the wait for idle; 0 when idle was never reached.</summary>
        public static uint CalcBootTime(uint elapsedSeconds) => elapsedSeconds == 0 ? 0 :
            (uint)Math.Max(0, (ServiceStartTime - BootTimeEventLogReader.ReadBootEvents().SystemStarted).TotalSeconds + elapsedSeconds);

        /// <summary>The earlier boot times the saving is measured against: sorted, without the fastest and the slowest when more than two.</summary>
        public static List<uint> MiddleValues(uint[] bootTimes)
        {
            var sorted = bootTimes.OrderBy(value => value).ToList();
            return sorted.Count > 2 ? sorted.GetRange(1, sorted.Count - 2) : sorted;
        }

        /// <summary>The average of the middle earlier boot times minus this boot time, never below 0.</summary>
        public static uint CalcSavedTime(uint bootTime, uint[] earlierBootTimes)
        {
            var middle = MiddleValues(earlierBootTimes);
            var average = middle.Count == 0 ? 0 : (uint)middle.Average(value => (double)value);
            return average > bootTime ? average - bootTime : 0;
        }

        /// <summary>Removes the boot-time test shortcuts from the common and the user startup folders; a missing one is skipped.</summary>
        public static void DeleteTestShortcuts()
        {
            foreach (var folder in new[] { Environment.SpecialFolder.CommonStartup, Environment.SpecialFolder.Startup })
            {
                try
                {
                    var dir = Environment.GetFolderPath(folder);
                    if (!string.IsNullOrEmpty(dir))
                        File.Delete(Path.Combine(dir, TestShortcutName));
                }
                catch (Exception ex)
                {
                    Log.Warning(LogModule.BootOptimizer, "Cannot delete test shortcut: " + ex.Message);
                }
            }
        }
    }

    public class BootEvents
    {
        public DateTime SystemStarted;
    }

    /// <summary>Boot durations from the Diagnostics-Performance event log (event 100, boot time in ms), newest first.</summary>
    public static class BootTimeEventLogReader
    {
        public static BootEvents ReadBootEvents() =>
            new BootEvents { SystemStarted = DateTime.Now.AddMilliseconds(-(Environment.TickCount & int.MaxValue)) };

        public static Dictionary<DateTime, uint> Read(int numOfLastItems)
        {
            var result = new Dictionary<DateTime, uint>();
            try
            {
                var query = new System.Diagnostics.Eventing.Reader.EventLogQuery("Microsoft-Windows-Diagnostics-Performance/Operational",
                    System.Diagnostics.Eventing.Reader.PathType.LogName, "*[System[(EventID=100)]]") { ReverseDirection = true };
                using (var reader = new System.Diagnostics.Eventing.Reader.EventLogReader(query))
                    for (var e = reader.ReadEvent(); e != null && result.Count < numOfLastItems; e = reader.ReadEvent())
                        if (e.TimeCreated.HasValue && !result.ContainsKey(e.TimeCreated.Value) && e.Properties.Count > 5)
                            result.Add(e.TimeCreated.Value, (uint)(Convert.ToUInt64(e.Properties[5].Value) / 1000));
            }
            catch (Exception ex)
            {
                Log.Verbose(LogModule.BootOptimizer, "Boot time event log not readable: " + ex.Message);
            }
            return result;
        }
    }
}
