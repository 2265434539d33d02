/*
 * Lets callers detach a decision maker from the sensors feeding it.
 */
namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker
{
    public interface IDecisionMaker
    {
        void UnsubFromSensors();
    }
}
