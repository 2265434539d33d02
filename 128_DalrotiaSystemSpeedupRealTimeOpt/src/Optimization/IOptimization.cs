using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;


namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization
{
    /// <summary>
    /// An optimization works as single unit and implements system-resource influencing functions
    /// like call to cpu priority etc.
    /// </summary>
    public interface IOptimization
    {
        /// <summary>
        /// The meaning of param depends on the implementation; the return value reports whether it
        /// acted.
        /// </summary>
        bool Execute(ProcInfo procInfo, object param);
    }
}
