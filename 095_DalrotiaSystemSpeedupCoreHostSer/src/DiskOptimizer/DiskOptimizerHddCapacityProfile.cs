/*
 * Capacity preset that differs from the HddSsd Capacity preset only in using manual rather than
 * recommended virtual memory.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerHddCapacityProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// Assigned after the base constructor runs, so every new instance ends construction with
        /// these values.
        /// </summary>
        public DiskOptimizerHddCapacityProfile()
        {
            Type = DiskOptimizerProfileType.Capacity;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Manual;
            IndexingService = true;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Balanced;
            SystemRestore = true;
        }
    }
}
