/*
 * Reliability preset matching the HddSsd Reliability one; unlike the Hdd Capacity preset it uses
 * recommended virtual memory and turns indexing off.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerHddReliabilityProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// Prefetch stays on here, whereas the Ssd and SsdHdd Reliability presets turn it off;
        /// every other value is the same.
        /// </summary>
        public DiskOptimizerHddReliabilityProfile()
        {
            Type = DiskOptimizerProfileType.Reliability;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Recommended;
            IndexingService = false;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Balanced;
            SystemRestore = true;
        }
    }
}
