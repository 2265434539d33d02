using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Profile VirtualMemory
    /// </summary>
    [Serializable]
    public enum DiskOptimizerProfileVirtualMemory
    {
        // Windows will manage virtual memory settings for all drives.

        SystemManaged, // AutomaticManagedPagefile

        // No paging file
        NoneSystemManaged,

        // User defined - Customized paging file

        Custom,
        // used by the host services (095), declared nowhere
        Manual,
        Recommended,
        // used by the view models (140): Windows-managed paging file, which they show as enabled
        Default = SystemManaged,
        Enabled = SystemManaged
    }
}
