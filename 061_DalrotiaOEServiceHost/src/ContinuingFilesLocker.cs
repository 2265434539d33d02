/*
 * Locks every path the base locker holds, logging each failure and moving on, so one file that
 * can't be locked does not stop the others from being locked.
 */
using System;
using System.Collections.ObjectModel;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
    public class ContinuingFilesLocker : FilesLocker
    {
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public ContinuingFilesLocker(ReadOnlyCollection<string> filesPath)
            : base(filesPath)
        {
        }

        public override void LockAll()
        {
            foreach (var filePath in FilesPath)
            {
                // Catching per file is what lets the loop continue; the exception is logged with
                // its path and not rethrown.
                try
                {
                    Lock(filePath);
                }
                catch (Exception ex)
                {
                    logger.Value.Error(ex, $"Could not lock file {filePath} due to: {ex.Message}");
                }
            }
        }
    }
}
