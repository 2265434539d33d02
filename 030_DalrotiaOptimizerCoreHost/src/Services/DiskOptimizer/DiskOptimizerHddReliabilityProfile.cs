/*
 * Reliability preset for the HDD case. Hibernation, the paging file and indexing are off,
 * prefetch/superfetch is on, the write cache is on with flushing, the power option is DoNothing
 * and system restore is on. These values are identical to DiskOptimizerHddSsdReliabilityProfile.
 */
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerHddReliabilityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerHddReliabilityProfile()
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
