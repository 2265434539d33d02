/*
 * Started, progress and finished events for the file shredder; the finished event carries
 * DeletionFinishedEventArgs.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IFileShredderServiceEvents
    {
        event StartedEventHandler OnStarted;

        event ProgressEventHandler OnProgress;

        event FinishedEventHandler OnFinished;
    }
}
