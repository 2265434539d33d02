/*
 * Nullable priority class, affinity mask and I/O priority values, plus a long count; null means no
 * value is held.
 */
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker
{
    public class OptInfo
    {
        public PriorityClass? PriorityOpt;
        public nint? AffinityOpt;
        public ProcessIoPriority? IoPriorityOpt;
        public long OptCount;
    }
}
