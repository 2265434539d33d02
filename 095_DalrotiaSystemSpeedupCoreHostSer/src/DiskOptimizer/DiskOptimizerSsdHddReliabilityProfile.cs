/*
 * Reliability preset whose values match the Ssd Reliability preset; it differs from the Hdd
 * Reliability one only by turning prefetch off.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerSsdHddReliabilityProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// Both indexing and prefetch are off here, the only SsdHdd preset to turn indexing off.
        /// </summary>
        public DiskOptimizerSsdHddReliabilityProfile()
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
