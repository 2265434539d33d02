using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Used to update the GUI while shredding and at the end.
    /// </summary>
    [Serializable]
    public sealed class DeletionProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The current [scanning] file name.
        /// </summary>
        public string CurrentFileName { get; set; }

        /// <summary>
        /// current progress in promille
        /// </summary>
        public double ProgressPromille { get; set; }

        // What the UI's progress page (140 FileShredderProgressViewModel) reads: the sizes and passes of the run, and
        // the user's cancel.
        public long TotalFileSizes { get; set; }
        public long CurrentFileSize { get; set; }
        public long RemainingData { get; set; }
        public int Passes { get; set; }
        public int TotalPasses { get; set; }
        public bool IsCanceled { get; set; }
    }

    /// <summary>
    /// Data: Failed entry container object
    /// </summary>
    [Serializable]
    public class FailedEntry
    {
        /// <summary>
        /// Gets or sets the reason.
        /// </summary>
        public DeletionErrors Reason { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        public string path { get; set; }
    }

    /// <summary>
    /// This event is raised when deleting is finished
    /// </summary>
    [Serializable]
    public sealed class DeletionFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Collection of all the failedentry objects.
        /// </summary>
        public List<FailedEntry> ErrorPaths { get; set; }

        
        /// <summary>
        /// list all paths deleted
        /// </summary>
        public List<string> DeletedFilesAndFolders { get; set; }

        /// <summary>
        /// list all output left in queue
        /// </summary>
        public List<string> RemainingPaths { get; set; }
    }
}
