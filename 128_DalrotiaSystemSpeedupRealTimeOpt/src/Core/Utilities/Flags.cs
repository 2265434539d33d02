using System;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities
{

    /// <summary>
    /// Each value is a distinct bit, so several can be combined with |.
    /// </summary>
    [Flags]
    public enum Flags
    {
        None = 0,
        StartBoost = 8,
        Exclude = 1,
        AlwaysBoost = 2,
        AlwaysThrottle = 16,
        BoostNoThrottle = 4
    }

}
