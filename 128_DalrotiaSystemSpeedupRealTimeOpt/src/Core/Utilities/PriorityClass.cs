namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{
    /// <summary>
    /// Win32 priority class values; the two background-mode values switch a mode on or off.
    /// </summary>
    public enum PriorityClass : uint
    {
        AboveNormal = 0x00008000,
        BELOW_NORMAL_PRIORITY_CLASS = 0x00004000,
        /// <summary>
        /// Don't use this flag.
        /// </summary>
        High = 0x00000080,
        Idle = 0x00000040,
        NORMAL_PRIORITY_CLASS = 0x00000020,
        /// <summary>
        /// Background begin and end are not priority classes.
        /// </summary>
        PROCESS_MODE_BACKGROUND_BEGIN = 0x00100000,
        PROCESS_MODE_BACKGROUND_END = 0x00200000,
        /// <summary>
        ///      Don't use this flag.
        /// </summary>
        REALTIME_PRIORITY_CLASS = 0x00000100
    }
}
