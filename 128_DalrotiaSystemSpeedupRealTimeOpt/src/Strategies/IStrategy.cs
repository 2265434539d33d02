using System;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies
{
    /// <summary>
    /// Strategies uses the information provided by sensors to create an optimization plan
    /// </summary>
    public interface IStrategy : IDisposable
    {
        /// <summary>
        /// Builds and applies an optimization plan from one sensor trigger.
        /// </summary>
        void Execute(ITriggerParameter tp);

        /// <summary>
        /// Lets callers skip a disabled strategy.
        /// </summary>
        bool IsEnabled { get; }
    }
}
