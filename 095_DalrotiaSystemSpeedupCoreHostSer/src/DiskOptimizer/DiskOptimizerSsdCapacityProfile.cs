/*
 * Capacity preset whose values match the SsdHdd Capacity preset; it differs from the HddSsd
 * Capacity one only by turning prefetch off.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerSsdCapacityProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// Every new instance ends construction with this fixed combination, whose Type is
        /// Capacity.
        /// </summary>
        public DiskOptimizerSsdCapacityProfile()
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
