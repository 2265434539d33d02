/*
 * Capacity preset that differs from the Hdd Capacity preset only in using recommended virtual
 * memory instead of manual.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerHddSsdCapacityProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// Compared with the Ssd Capacity preset, the only difference is that prefetch stays on;
        /// all other values match.
        /// </summary>
        public DiskOptimizerHddSsdCapacityProfile()
        {
            Type = DiskOptimizerProfileType.Capacity;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Recommended;
            IndexingService = true;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Balanced;
            SystemRestore = true;
        }
    }
}
