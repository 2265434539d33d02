/*
 * Performance preset. It is the only profile here with hibernation, indexing and a system-managed
 * paging file on, write-cache flushing off, prefetch/superfetch off and TurnOffTheDisc as the
 * power option. System restore and the write cache stay on.
 */
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerSsdHddPerformanceProfile : DiskOptimizerProfile
    {
        public DiskOptimizerSsdHddPerformanceProfile()
        {
            Type = DiskOptimizerProfileType.Performance;
            HibernationMode = true;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.SystemManaged;
            IndexingService = true;
            PrefetchSuperFetch = false;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = false;
            PowerOption = DiskOptimizerProfilePowerOption.TurnOffTheDisc;
            SystemRestore = true;
        }
    }
}
