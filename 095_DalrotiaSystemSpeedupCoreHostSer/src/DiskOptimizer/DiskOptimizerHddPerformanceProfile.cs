/*
 * Performance preset with the same values as the HddSsd Performance one; it differs from the Ssd
 * Performance preset only by leaving prefetch on.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerHddPerformanceProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// The only Hdd preset that turns hibernation on, turns write-cache flushing off and
        /// selects the performance power option.
        /// </summary>
        public DiskOptimizerHddPerformanceProfile()
        {
            Type = DiskOptimizerProfileType.Performance;
            HibernationMode = true;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Manual;
            IndexingService = true;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = false;
            PowerOption = DiskOptimizerProfilePowerOption.Performance;
            SystemRestore = true;
        }
    }
}
