/*
 * Boot apply contract split three ways: the base has optimize, cancel and status calls, the host
 * adds per-item optimization and initialization, and the client adds started, progress and
 * finished events.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootApplyServiceBase
    {
        DefaultResponse Optimize(BootApplyOptimizeArgs args);

        DefaultResponse Cancel();

        BootOptimizerCommandStatusResponse GetStatus();
    }

    public interface IBootApplyServiceHost : IBootApplyServiceBase
    {
        DefaultResponse OptimizeItem(BootApplyOptimizeItemArgs args);

        DefaultResponse Initialize(BootApplyInitializeArgs args);
    }

    public interface IBootApplyServiceClient : IBootApplyServiceBase
    {
        event BootApplyStartedEventHandler OnStarted;

        event BootApplyProgressEventHandler OnProgress;

        event BootApplyFinishedEventHandler OnFinished;
    }
}
