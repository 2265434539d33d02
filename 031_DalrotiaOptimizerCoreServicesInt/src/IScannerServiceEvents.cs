/*
 * Scanner events for progress and for each new state, which is carried as an EResponse.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IScannerServiceEvents
    {
        event ScannerProgressEventHandler OnProgress;

        event ScannerNewStateEventHandler OnNewState;
	}
}
