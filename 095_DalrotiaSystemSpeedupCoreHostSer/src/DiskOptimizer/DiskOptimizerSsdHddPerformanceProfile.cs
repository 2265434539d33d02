/*
 * Performance preset whose values match the Ssd Performance preset; it differs from the Hdd
 * Performance one only by turning prefetch off.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerSsdHddPerformanceProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// The only SsdHdd preset that turns hibernation on, turns write-cache flushing off and
        /// selects the performance power option.
        /// </summary>
        public DiskOptimizerSsdHddPerformanceProfile()
        {
            Type = DiskOptimizerProfileType.Performance;
            HibernationMode = true;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Manual;
            IndexingService = true;
            PrefetchSuperFetch = false;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = false;
            PowerOption = DiskOptimizerProfilePowerOption.Performance;
            SystemRestore = true;
        }
    }
}
