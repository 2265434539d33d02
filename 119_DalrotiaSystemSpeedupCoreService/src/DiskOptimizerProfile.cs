using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// One disk tuning profile; each flag turns one setting on or off.
    /// </summary>
    [Serializable]
    public class DiskOptimizerProfile
    {
        // profile type
        public DiskOptimizerProfileType Type { get; set; }
        // hibernation and swapfile
        public bool HibernationMode { get; set; }
        // virtual memory
        public DiskOptimizerProfileVirtualMemory VirtualMemory { get; set; }
        // indexing service
        public bool IndexingService { get; set; }
        // prefetch and superfetch
        public bool PrefetchSuperFetch { get; set; }
        // write cache buffer
        public bool WriteCacheBuffer { get; set; }
        // write cache buffer flushing
        public bool WriteCacheBufferFlushing { get; set; }
        // power options
        public DiskOptimizerProfilePowerOption PowerOption { get; set; }
        // system restore creation
        public bool SystemRestore { get; set; }
    }
}
