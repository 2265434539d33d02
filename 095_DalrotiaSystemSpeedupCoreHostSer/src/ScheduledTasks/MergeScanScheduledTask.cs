/*
 * Supplies the arguments for a scheduled merge scan after logging a verbose entry. The scan runs
 * at low priority, without force, in the session of the current host process.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System.Diagnostics;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    public class MergeScanScheduledTask : ScanScheduledTaskBase
    {
        protected override ScannerStartScanArgs GetScannerStartArgs()
        {
            Log.Verbose(LogModule.Scheduler, "Performing scheduled merge scan");
            return new ScannerStartScanArgs
            {
                Priority = ScannerStartPriority.Low,
                SessionId = Process.GetCurrentProcess().SessionId,
                Type = ScannerStartType.MergeScan,
                Force = false
            };
        }
    }
}
