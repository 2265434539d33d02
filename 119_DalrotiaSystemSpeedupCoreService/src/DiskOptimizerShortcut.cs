using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public enum DiskOptimizerShortcut
    {
        /// <summary>
        /// Explicit numbers keep stored values stable. Do not renumber existing entries.
        /// </summary>
        VirtualMemory = 0,

        SystemRestore = 1,

        PowerOption   = 2,
        // the names the client proxy (127) uses
        PageFile = VirtualMemory,
        RestorePoint = SystemRestore,
        PowerProfile = PowerOption,
        // the view models' (140) name
        PowerOptions = PowerOption
    }
}
