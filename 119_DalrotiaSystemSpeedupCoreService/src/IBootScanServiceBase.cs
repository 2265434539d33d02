/*
 * Boot scan contract with analyze, cancel and status calls in the base, to which the client adds
 * started, finished and progress events. Analyze returns only a DefaultResponse, while the typed
 * status comes from GetStatus.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootScanServiceBase
    {
        DefaultResponse Analyze(BootScanAnalyzeArgs args);

        DefaultResponse Cancel();

        BootScanGetStatusResponse GetStatus();
    }

    public interface IBootScanServiceClient : IBootScanServiceBase
    {
        event BootScanStartedEventHandler OnStarted;

        event BootScanFinishedEventHandler OnFinished;

        event BootScanProgressEventHandler OnProgress;
    }
}
