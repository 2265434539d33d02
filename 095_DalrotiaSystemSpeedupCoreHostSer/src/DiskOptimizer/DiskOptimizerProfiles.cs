/*
 * Twelve fixed presets of disk settings, one for each pairing of a profile type (Capacity,
 * Performance or Reliability) with a drive variant named Hdd, Ssd, HddSsd or SsdHdd. Each class
 * derives from DiskOptimizerProfile and has only a constructor that assigns the same nine
 * properties, so an instance carries its whole preset as soon as it is created. Within every type,
 * the Hdd and HddSsd variants turn PrefetchSuperFetch on and the Ssd and SsdHdd variants turn it
 * off. WriteCacheBuffer and SystemRestore are true in all twelve presets, so only the other seven
 * properties tell the presets apart.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database.SQLiteORM;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer
{
    public class DiskOptimizerHddCapacityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerHddCapacityProfile()
        {
            // All four Capacity presets pair HibernationMode false with the Hybrid_Shutdown power
            // option and keep indexing and write-cache flushing on.
            Type = DiskOptimizerProfileType.Capacity;
            HibernationMode = false;
            // This is the only Capacity preset with SystemManaged virtual memory; the Ssd, HddSsd
            // and SsdHdd Capacity presets use Smaller.
            VirtualMemory = DiskOptimizerProfileVirtualMemory.SystemManaged;
            IndexingService = true;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Hybrid_Shutdown;
            SystemRestore = true;
        }
    }

    /// <summary>
    /// Matches the Hdd Capacity preset except that VirtualMemory is Smaller and PrefetchSuperFetch
    /// is off.
    /// </summary>
    public class DiskOptimizerSsdCapacityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerSsdCapacityProfile()
        {
            Type = DiskOptimizerProfileType.Capacity;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Smaller;
            IndexingService = true;
            PrefetchSuperFetch = false;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Hybrid_Shutdown;
            SystemRestore = true;
        }
    }

    /// <summary>
    /// Same values as the Ssd Capacity preset except PrefetchSuperFetch, which stays on as in the
    /// Hdd variant.
    /// </summary>
    public class DiskOptimizerHddSsdCapacityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerHddSsdCapacityProfile()
        {
            Type = DiskOptimizerProfileType.Capacity;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Smaller;
            IndexingService = true;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Hybrid_Shutdown;
            SystemRestore = true;
        }
    }

    /// <summary>
    /// Identical, property for property, to the Ssd Capacity preset, so only the class name
    /// separates the two.
    /// </summary>
    public class DiskOptimizerSsdHddCapacityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerSsdHddCapacityProfile()
        {
            Type = DiskOptimizerProfileType.Capacity;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Smaller;
            IndexingService = true;
            PrefetchSuperFetch = false;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Hybrid_Shutdown;
            SystemRestore = true;
        }
    }

    public class DiskOptimizerHddPerformanceProfile : DiskOptimizerProfile
    {
        public DiskOptimizerHddPerformanceProfile()
        {
            // Performance presets are the only ones that set HibernationMode true, choose the
            // Hibernate power option and switch WriteCacheBufferFlushing off, and all four keep
            // SystemManaged virtual memory.
            Type = DiskOptimizerProfileType.Performance;
            HibernationMode = true;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.SystemManaged;
            IndexingService = true;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = false;
            PowerOption = DiskOptimizerProfilePowerOption.Hibernate;
            SystemRestore = true;
        }
    }

    /// <summary>
    /// Differs from the Hdd Performance preset only by PrefetchSuperFetch being false.
    /// </summary>
    public class DiskOptimizerSsdPerformanceProfile : DiskOptimizerProfile
    {
        public DiskOptimizerSsdPerformanceProfile()
        {
            Type = DiskOptimizerProfileType.Performance;
            HibernationMode = true;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.SystemManaged;
            IndexingService = true;
            PrefetchSuperFetch = false;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = false;
            PowerOption = DiskOptimizerProfilePowerOption.Hibernate;
            SystemRestore = true;
        }
    }

    /// <summary>
    /// Holds exactly the same values as the Hdd Performance preset.
    /// </summary>
    public class DiskOptimizerHddSsdPerformanceProfile : DiskOptimizerProfile
    {
        public DiskOptimizerHddSsdPerformanceProfile()
        {
            Type = DiskOptimizerProfileType.Performance;
            HibernationMode = true;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.SystemManaged;
            IndexingService = true;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = false;
            PowerOption = DiskOptimizerProfilePowerOption.Hibernate;
            SystemRestore = true;
        }
    }

    /// <summary>
    /// Holds exactly the same values as the Ssd Performance preset.
    /// </summary>
    public class DiskOptimizerSsdHddPerformanceProfile : DiskOptimizerProfile
    {
        public DiskOptimizerSsdHddPerformanceProfile()
        {
            Type = DiskOptimizerProfileType.Performance;
            HibernationMode = true;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.SystemManaged;
            IndexingService = true;
            PrefetchSuperFetch = false;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = false;
            PowerOption = DiskOptimizerProfilePowerOption.Hibernate;
            SystemRestore = true;
        }
    }

    public class DiskOptimizerHddReliabilityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerHddReliabilityProfile()
        {
            // Reliability presets are the only ones with IndexingService false; they share the
            // Capacity choices for hibernation, write-cache flushing and power option, and all
            // four use Smaller virtual memory.
            Type = DiskOptimizerProfileType.Reliability;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Smaller;
            IndexingService = false;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Hybrid_Shutdown;
            SystemRestore = true;
        }
    }

    /// <summary>
    /// Differs from the Hdd Reliability preset only by PrefetchSuperFetch being false.
    /// </summary>
    public class DiskOptimizerSsdReliabilityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerSsdReliabilityProfile()
        {
            Type = DiskOptimizerProfileType.Reliability;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Smaller;
            IndexingService = false;
            PrefetchSuperFetch = false;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Hybrid_Shutdown;
            SystemRestore = true;
        }
    }

    /// <summary>
    /// Repeats the Hdd Reliability values unchanged.
    /// </summary>
    public class DiskOptimizerHddSsdReliabilityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerHddSsdReliabilityProfile()
        {
            Type = DiskOptimizerProfileType.Reliability;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Smaller;
            IndexingService = false;
            PrefetchSuperFetch = true;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Hybrid_Shutdown;
            SystemRestore = true;
        }
    }

    /// <summary>
    /// Repeats the Ssd Reliability values, so within this type the SsdHdd and Ssd classes differ
    /// only by name.
    /// </summary>
    public class DiskOptimizerSsdHddReliabilityProfile : DiskOptimizerProfile
    {
        public DiskOptimizerSsdHddReliabilityProfile()
        {
            Type = DiskOptimizerProfileType.Reliability;
            HibernationMode = false;
            VirtualMemory = DiskOptimizerProfileVirtualMemory.Smaller;
            IndexingService = false;
            PrefetchSuperFetch = false;
            WriteCacheBuffer = true;
            WriteCacheBufferFlushing = true;
            PowerOption = DiskOptimizerProfilePowerOption.Hybrid_Shutdown;
            SystemRestore = true;
        }
    }
}
