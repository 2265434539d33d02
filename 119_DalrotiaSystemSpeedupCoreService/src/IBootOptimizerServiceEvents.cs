/*
 * Events a boot optimizer raises for progress, start, finish and each new item's details, each
 * with its own delegate type.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootOptimizerServiceEvents
    {
        #region Events.

        event BootOptimizerProgressEventHandler OnProgress;
        event BootOptimizerFinishedEventHandler OnFinished;
        event BootOptimizerStartedEventHandler OnStarted;
        event BootOptimizerDisplayNewItemEventHandler OnNewItemDetails;
        #endregion
    }
}
