/*
 * Reliability preset whose values match the Hdd Reliability preset field for field.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerHddSsdReliabilityProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// Among the Capacity, Performance and Reliability presets for this drive mix, only this
        /// one turns indexing off.
        /// </summary>
        public DiskOptimizerHddSsdReliabilityProfile()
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
