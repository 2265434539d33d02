/*
 * Describes one disk optimizer profile: its type and the system options it turns on or off. These
 * cover hibernation, virtual memory, indexing, prefetch, write caching, power options and system
 * restore. It is plain data and does not derive from Message; it travels inside
 * DiskOptimizerSetProfileArgs.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class DiskOptimizerProfile
    {
        public DiskOptimizerProfileType Type { get; set; }

        public bool HibernationMode { get; set; }

        public DiskOptimizerProfileVirtualMemory VirtualMemory { get; set; }
        
        public bool IndexingService { get; set; }

        public bool PrefetchSuperFetch { get; set; }

        public bool WriteCacheBuffer { get; set; }

        public bool WriteCacheBufferFlushing { get; set; }

        public DiskOptimizerProfilePowerOption PowerOption { get; set; }

        public bool SystemRestore { get; set; }
    }
}
