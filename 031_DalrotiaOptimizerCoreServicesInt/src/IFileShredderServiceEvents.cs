/*
 * Started, progress and finished events for shredding; the progress event carries deletion
 * progress arguments.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IFileShredderServiceEvents
    {
        event StartedEventHandler OnStarted;

        event ProgressEventHandler OnProgress;

        event FinishedEventHandler OnFinished;
    }
}
