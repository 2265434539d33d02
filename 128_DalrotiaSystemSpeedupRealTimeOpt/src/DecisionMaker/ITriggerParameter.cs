// The marker of the sensor trigger payloads (declared nowhere in the first commit).
namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker
{
    public interface ITriggerParameter
    {
    }
}
