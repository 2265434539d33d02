/*
 * Scanner progress and new-state events.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IScannerServiceEvents
    {
        event ScannerProgressEventHandler OnProgress;

        event ScannerNewStateEventHandler OnNewState;
    }
}
