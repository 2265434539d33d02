/*
 * Contract for sending a reboot event with a duration in seconds, and an optimization event.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootOptimizerAI
    {
        void SendRebootEvent(uint durationInSeconds);

        void SendOptimizationEvent();
    }
}
