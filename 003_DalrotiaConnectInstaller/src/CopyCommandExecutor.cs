/*
 * Performs one file copy and reports the outcome as a message instead of throwing. The caller
 * learns of a failure only from the message text.
 */
using System;
using System.IO;
using Dalrotia.Connect.Installer.Deployment.App;

namespace Dalrotia.Connect.Installer
{
    /// <summary>
    /// The elevated copyFile run: copies the source over the destination (making its folder) and
    /// reports "SUCCESS" or the error message as FileCopyFinished.
    /// </summary>
    public class CopyCommandExecutor : IDisposable
    {
        private readonly IAppInstallerMessageSender messageSender;
        private readonly FileInfo source;
        private readonly string destination;

        public CopyCommandExecutor(IAppInstallerMessageSender messageSender, FileInfo source, string destination)
        {
            this.messageSender = messageSender;
            this.source = source;
            this.destination = destination;
        }

        public void Execute()
        {
            string result;
            try
            {
                // GetDirectoryName returns null for a root path, and the CreateDirectory call that
                // follows then throws; that is reported like any other failure. Creating a folder
                // that already exists does nothing.
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                // Overwrite is true, so an existing destination file is replaced.
                source.CopyTo(destination, true);
                result = "SUCCESS";
            }
            catch (Exception e)
            {
                // The message text is sent as the result, so any result other than "SUCCESS" must
                // be read as a failure.
                result = e.Message;
            }

            Logger.Instance.Info($"Copy from {source.FullName} to {destination}: {result}");
            messageSender.Send(AppInstallerMessageType.FileCopyFinished, result);
        }

        public void Dispose()
        {
        }
    }
}
