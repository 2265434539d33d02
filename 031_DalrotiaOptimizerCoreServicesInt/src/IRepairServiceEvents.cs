/*
 * Repair events reuse the scanner delegates for progress, finished and started.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IRepairServiceEvents
    {
        event ScannerProgressEventHandler OnProgress;

        event ScannerFinishedEventHandler OnFinished;

        event ScannerStartedEventHandler OnStarted;
    }
}
