/*
 * Performance preset whose values match the SsdHdd Performance preset field for field.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerSsdPerformanceProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// Virtual memory stays manual here, whereas the Ssd Capacity and Reliability presets use
        /// recommended.
        /// </summary>
        public DiskOptimizerSsdPerformanceProfile()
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
