/*
 * Carries the outcome of a self-update check and, when a download path was chosen, the file the
 * update was written to.
 */
using System;
using System.IO;

namespace Dalrotia.Spotlight.Bootstrapper.Services.SelfUpdate
{
    public class SelfUpdateFinishedEventArgs : EventArgs
    {
        public SelfUpdateFinishedEventArgs(SelfUpdateResult updateResult, FileInfo updateFile)
        {
            UpdateResult = updateResult;
            UpdateFile = updateFile;
        }

        /// <summary>
        /// Used for results that have no file, such as NotSupported or UpdateError, so UpdateFile
        /// is null.
        /// </summary>
        public SelfUpdateFinishedEventArgs(SelfUpdateResult updateResult) : this(updateResult, null)
        {
        }

        public SelfUpdateResult UpdateResult { get; }
        public FileInfo UpdateFile { get; }
    }
}
