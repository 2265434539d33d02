/*
 * Runs boot-time measurement, reports seconds, system readiness and reason, and raises
 * BootTimeReady with optimization flags.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootTimeBackend
    {
        void Run();
        uint GetBootTimeInSec();
        bool GetSystemReady();
        BootTimeReason GetBootTimeReason();

        event BootTimeReadyEventHandler BootTimeReady;
    }
}
