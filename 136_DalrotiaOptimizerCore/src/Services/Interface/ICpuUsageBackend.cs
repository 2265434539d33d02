/*
 * Returns process usage entries; the count argument defaults to four.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ICpuUsageBackend
    {
        List<ProcessUsage> GetProcessList(int countTopProcesses = 4 );
    }
}
