/*
 * Reliability preset for the HDD+SSD case. Hibernation, the paging file and indexing are off,
 * prefetch/superfetch is on, the write cache is on with flushing, the power option is DoNothing
 * and system restore is on. These values are identical to DiskOptimizerHddReliabilityProfile.
 */
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerHddSsdReliabilityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerHddSsdReliabilityProfile()
        {
            Type = DiskOptimizerProfileType.Reliability;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.NoPagingFile;
            IndexingService = false;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.DoNothing;
            SystemRestore = true;
        }
    }
}
