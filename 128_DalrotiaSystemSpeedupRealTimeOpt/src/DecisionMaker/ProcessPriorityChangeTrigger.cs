namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker
{
    /// <summary>
    /// Raised on every CPU sensor tick and carries the total CPU usage from 0 to 100.
    /// </summary>
    public class ProcessPriorityChangeTrigger : ITriggerParameter
    {
        /// <summary>
        /// Total current CPU usage.
        /// </summary>
        public float CurrentCpuUsageTotal { get; set; }
    }
}
