/*
 * Reliability preset for the SSD+HDD case. It matches the HDD reliability profiles except that
 * prefetch/superfetch is off. The paging file, hibernation and indexing are off, the write cache
 * and flushing are on, and system restore is on.
 */
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerSsdHddReliabilityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerSsdHddReliabilityProfile()
        {
            Type = DiskOptimizerProfileType.Reliability;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.NoPagingFile;
            IndexingService = false;
            PrefetchSuperFetch = false;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.DoNothing;
            SystemRestore = true;
        }
    }
}
