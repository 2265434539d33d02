namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker
{
    /// <summary>
    /// Parameters for a process start event.
    /// </summary>
    public class ProcessStartTrigger : ITriggerParameter
    {
        /// <summary>
        /// ID of started or created process.
        /// </summary>
        public int Pid { get; set; }
    }
}
