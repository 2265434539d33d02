/*
 * Reports boot time as an unsigned count of seconds and a system-ready flag, and raises
 * BootTimeReady.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IBootTimeBackend
    {
        void                            Run();
        uint                            GetBootTimeInSec();
        bool                            GetSystemReady();

        event BootTimeReadyEventHandler BootTimeReady;
    }
}
