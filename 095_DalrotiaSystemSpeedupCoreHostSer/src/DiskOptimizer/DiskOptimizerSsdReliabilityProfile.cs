/*
 * Reliability preset whose values match the SsdHdd Reliability preset field for field.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerSsdReliabilityProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// Compared with the Ssd Capacity preset, the only difference is that indexing is turned
        /// off.
        /// </summary>
        public DiskOptimizerSsdReliabilityProfile()
        {
            Type = DiskOptimizerProfileType.Reliability;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Recommended;
            IndexingService = false;
            PrefetchSuperFetch = false;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Balanced;
            SystemRestore = true;
        }
    }
}
