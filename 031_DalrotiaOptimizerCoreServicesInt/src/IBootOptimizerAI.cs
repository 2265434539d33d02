/*
 * Sends boot events, either a reboot with its duration in seconds or an optimization.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IBootOptimizerAI
    {
        void SendRebootEvent(uint durationInSeconds);

        void SendOptimizationEvent();
    }
}
