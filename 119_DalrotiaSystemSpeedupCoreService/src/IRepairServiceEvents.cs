/*
 * Repair events reuse the scanner's progress, finished and started delegate types.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IRepairServiceEvents
    {
        event ScannerProgressEventHandler OnProgress;

        event ScannerFinishedEventHandler OnFinished;

        event ScannerStartedEventHandler OnStarted;
    }
}
