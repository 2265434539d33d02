/*
 * Reliability preset for the SSD case. Its values are identical to
 * DiskOptimizerSsdHddReliabilityProfile: prefetch/superfetch, hibernation, indexing and the paging
 * file are off, the write cache and flushing are on, the power option is DoNothing and system
 * restore is on.
 */
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerSsdReliabilityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerSsdReliabilityProfile()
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
