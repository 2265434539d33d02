namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker
{
    /// <summary>
    /// Raised on every CPU sensor tick with the total usage as a percentage.
    /// </summary>
    public class ProcessorAffinityChangeTrigger : ITriggerParameter
    {
        /// <summary>
        /// Total average CPU usage.
        /// </summary>
        public float CurrentCpuUsageTotal { get; set; }
    }
}
