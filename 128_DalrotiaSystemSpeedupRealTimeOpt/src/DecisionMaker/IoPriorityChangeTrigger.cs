namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker
{
    /// <summary>
    /// Disk usage parameters for I/O priority decisions.
    /// </summary>
    public class IoPriorityChangeTrigger : ITriggerParameter
    {
        /// <summary>
        /// Currently highest measured disk usage, percent. 
        /// </summary>
        public double CurrentHighestDiskUsage { get; set; }
    }

    /// <summary>
    /// Carries the process whose flags changed. A null value makes the strategy do nothing.
    /// </summary>
    public class ProcessRegistryFlagsChangeTrigger : ITriggerParameter
    {
        /// <summary>
        /// Process whose flags have changed.
        /// </summary>
        public Core.DecisionMaker.ProcInfo ProcInfo { get; set; }
    }
}
