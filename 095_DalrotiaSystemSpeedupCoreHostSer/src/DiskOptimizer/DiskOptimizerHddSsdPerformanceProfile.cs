/*
 * Performance preset whose values match the Hdd Performance preset field for field.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerHddSsdPerformanceProfile : DiskOptimizerProfile
    {
        /// <summary>
        /// Write-cache flushing is off and hibernation on, the reverse of the Capacity and
        /// Reliability presets for the same drive mix.
        /// </summary>
        public DiskOptimizerHddSsdPerformanceProfile()
        {
            Type = DiskOptimizerProfileType.Performance;
            HibernationMode = true;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Manual;
            IndexingService = true;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = false;
            PowerOption = DiskOptimizerProfilePowerOption.Performance;
            SystemRestore = true;
        }
    }
}
