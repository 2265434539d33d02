// The hard-coded exclusions of the real-time optimizer the host service lists (RealTimeOptimizerService calls
// ExclusionList.GetRealTimeOptimizerExclusions, declared nowhere): the system processes the optimizer never changes.
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    internal static class RealTimeOptimizerExclusionList
    {
        public static IEnumerable<string> GetRealTimeOptimizerExclusions() => new[]
        {
            "System", "Idle", "smss", "csrss", "wininit", "winlogon", "services", "lsass", "dwm", "audiodg",
            "Dalrotia.SystemSpeedup.RealTimeOptimizer"
        };
    }
}
