/*
 * Returns per-process usage entries; if the caller gives no count, four top processes are
 * requested.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{

    public interface ICpuUsageBackend
    {
        List<ProcessUsage> GetProcessList(int countTopProcesses = 4);
    }
}
