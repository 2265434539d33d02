/*
 * Snapshot of system-wide state: total and per-core CPU use, disk use keyed by an int, free RAM in
 * megabytes, and current and previous foreground process numbers.
 */
using System.Collections.Generic;


namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker
{
    public class SysInfo
    {
        public float CpuUsageCurrentTotal { get; set; }
        public float[] CpuUsageCurrentCores { get; set; }
        public Dictionary<int, double> DiskUsageCurrent { get; set; }
        public double RamUsageCurrentFreeMB { get; set; }
        public int ForegroundProcessCurrent { get; set; }
        public int ForegroundProcessPrev { get; set; }
    }
}
