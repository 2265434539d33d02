/*
 * Boot time contract: history, system state and enabling calculation in the base; the host adds
 * Run and a SystemIsReady event.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootTimeServiceBase
    {
        BootTimeGetHistoryResponse GetHistory(BootTimeGetHistoryArgs args);

        BootTimeGetSystemStateResponse GetSystemState();

        DefaultResponse EnableCalculation();
    }

    public interface IBootTimeServiceHost : IBootTimeServiceBase
    {
        DefaultResponse Run(BootTimeRunArgs args);

        event BootTimeSystemIsReadyEventHandler SystemIsReady;
    }
}
