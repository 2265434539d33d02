/*
 * Defines the file shredder messages. FileShredderArgs lists the paths to shred, with the method
 * and the SSD and hidden-file options. The two EventArgs types report progress during deletion and
 * the outcome when it finishes. The outcome lists failed entries with a DeletionErrors reason,
 * along with deleted and remaining paths.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public sealed class DeletionProgressEventArgs : EventArgs
    {
        public bool IsCanceled { get; set; }

        public int Passes { get; set; }

        public int TotalPasses { get; set; }

        public Int64 TotalFileSizes { get; set; }

        public string CurrentFileName { get; set; }

        public long CurrentFileSize { get; set; }

        public Int64 RemainingData { get; set; }
    }

    /// <summary>
    /// Pairs a failed path with its DeletionErrors reason. The property is named path in lowercase.
    /// </summary>
    [Serializable]
    public class FailedEntry
    {
        public DeletionErrors Reason { get; set; }

        public string path { get; set; }
    }

    [Serializable]
    public sealed class DeletionFinishedEventArgs : EventArgs
    {
        public List<FailedEntry> ErrorPaths { get; set; }

        public List<string> DeletedFilesAndFolders { get; set; }

        public List<string> RemainingPaths { get; set; }
    }

    [Serializable]
    public class FileShredderArgs : DefaultArgs
    {
        public FileShredderArgs()
        {
        }

        /// <summary>
        /// The file list is stored as given, not copied, so later changes the caller makes to the
        /// list are visible through FileNames.
        /// </summary>
        public FileShredderArgs(List<string> fileName, ShredderMethods deletionMethodInput)
        {
            DeletionMethod = deletionMethodInput;
            FileNames = fileName;
        }

        public List<string> FileNames { get; set; }

        public ShredderMethods DeletionMethod { get; set; }

        public bool TrimSSD { get; set; }

        public bool ShredSSD { get; set; }

        public bool DeleteHiddenSystem { get; set; }
    }
}
