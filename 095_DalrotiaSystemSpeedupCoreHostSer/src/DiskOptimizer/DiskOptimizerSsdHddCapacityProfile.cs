/*
 * Capacity preset whose values match the Ssd Capacity preset field for field, with prefetch off
 * and recommended virtual memory.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerSsdHddCapacityProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// Hibernation is off and write-cache flushing on, unlike the SsdHdd Performance preset.
        /// </summary>
        public DiskOptimizerSsdHddCapacityProfile()
        {
            Type = DiskOptimizerProfileType.Capacity;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Recommended;
            IndexingService = true;
            PrefetchSuperFetch = false;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Balanced;
            SystemRestore = true;
        }
    }
}
