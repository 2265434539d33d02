using System;

using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    // This Event is triggered when a new instance is available.
    public delegate void StartedEventHandler(object sender);
    // This Event is triggered when an instance reports progress.
    public delegate void ProgressEventHandler(object sender, DeletionProgressEventArgs e);
    // This Event is triggered when an instance has finished.
    public delegate void FinishedEventHandler(object sender, DeletionFinishedEventArgs args);
    //FileShredderFileFailedHandler
    public delegate void FileShredderFileFailedHandler(String path, DeletionErrors reason);

    /// <summary>
    /// Shredder events for start, progress and finish.
    /// </summary>
    public interface IFileShredderServiceEvents
    {
        event StartedEventHandler OnStarted;
        event ProgressEventHandler OnProgress;
        event FinishedEventHandler OnFinished;
    }
}
