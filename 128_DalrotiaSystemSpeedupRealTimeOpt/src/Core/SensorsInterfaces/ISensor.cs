using System;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.SensorsInterfaces
{
    /// <summary>
    /// A sensor serves as an information provider for the decision maker
    /// </summary>
    public interface ISensor
    {
        /// <summary>
        /// Raised with the trigger data that strategies read in their Execute.
        /// </summary>
        event EventHandler<ITriggerParameter> OnSensorTriggered;
    }
}
