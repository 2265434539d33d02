/*
 * Carries the previous and current foreground process ids to the strategy handling a foreground
 * change.
 */
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker
{
    public class ForegroundChangeTrigger : ITriggerParameter
    {
        public int PreviousForegroundPid { get; set; }
        public int CurrentForegroundPid { get; set; }
    }
}
