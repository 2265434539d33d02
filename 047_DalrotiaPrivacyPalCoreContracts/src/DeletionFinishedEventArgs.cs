 /*
  * Serializable shredding result: entries that failed with a reason, paths deleted, and paths left
  * over.
  */
 using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable]
    public sealed class DeletionFinishedEventArgs : EventArgs
    {
        public List<FailedEntry> ErrorPaths { get; set; }
        public List<String> DeletedFilesAndFolders { get; set; }
        public List<string> RemainingPaths { get; set; }
    }
}
