/*
 * Writes account data to a destination that needs elevated rights. The model is serialized to a
 * temporary JSON file, and the current executable is relaunched elevated with a copyFile command
 * that copies that file to the destination. The elevated process replies over a Core Foundation
 * message port on a fresh channel, and the writing thread waits up to 30 seconds for its
 * FileCopyFinished message. The temporary file and its folder are removed whether or not the copy
 * worked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.Security;

namespace Dalrotia.Connect.Installer.Deployment.Licensing
{
    public class ElevatedAccountInfoWriter : IElevatedAccountInfoWriter
    {
        private readonly IAuthorizationContext authorizationContext;
        private readonly IAppInstallerMessageReceiver messageReceiver;
        private bool disposed;
        private readonly string tokenDestinationPath;

        public ElevatedAccountInfoWriter(string tokenDestinationPath, IAuthorizationContext authorizationContext, IAppInstallerMessageReceiver messageReceiver)
        {
            this.tokenDestinationPath = tokenDestinationPath;
            this.messageReceiver = messageReceiver;
            this.authorizationContext = authorizationContext;
        }

        /// <summary>
        /// Runs the blocking Write on a thread-pool task, so the caller's thread is not held during
        /// the wait. Exceptions from Write surface when the task is awaited.
        /// </summary>
        public async Task WriteAsync(AccountInfoModel accountInfoModel)
        {
            Task task = new Task(() => Write(accountInfoModel));
            task.Start();
            await task;
        }

        private void Write(AccountInfoModel accountInfoModel)
        {
            // Written before the try, so a failure to write the temp file throws before the
            // message port is touched.
            string tokenTempFileName = WriteTokenToDisk(accountInfoModel);
            string copyResult = null;
            bool receivedResultOnTime;
            try
            {
                // A GUID gives each call its own channel name, so replies from separate writes do
                // not mix.
                var channel = Guid.NewGuid().ToString();
                string[] arguments =
                {
                    "-command=\"copyFile\"", $"-source=\"{tokenTempFileName}\"",
                    $"-destination={tokenDestinationPath}", $"-channel={channel}"
                };
                string filename = Process.GetCurrentProcess().MainModule.FileName;
                var processFinished = new EventWaitHandle(false, EventResetMode.ManualReset);
                // The port is opened and the handler attached before the elevated process starts,
                // so its reply cannot arrive unheard.
                messageReceiver.Open(channel);
                messageReceiver.MessageReceived += (sender, e) =>
                {
                    // Other message types are ignored. The reply text is stored before the handle
                    // is set, so the waiting thread reads it after WaitOne returns.
                    if (e.MessageType == AppInstallerMessageType.FileCopyFinished)
                    {
                        copyResult = e.MessageData;
                        processFinished.Set();
                    }
                };
                authorizationContext.StartElevatedProcess(filename, arguments);
                // False if no FileCopyFinished message arrives within 30 seconds.
                receivedResultOnTime = processFinished.WaitOne(TimeSpan.FromSeconds(30));
            }
            finally
            {
                // Deletes the file and then, recursively, its GUID-named parent folder; this also
                // runs when starting the elevated process throws.
                File.Delete(tokenTempFileName);
                Directory.Delete(Path.GetDirectoryName(tokenTempFileName), true);
            }
            if (!receivedResultOnTime)
                throw new TimeoutException("Elevated copy timed out.");
            // Any reply other than the exact text SUCCESS becomes an exception carrying that
            // reply.
            if (!copyResult.Equals("SUCCESS"))
                throw new Exception("Elevated write failed: " + copyResult);
        }

        /// <summary>
        /// Each call gets its own GUID folder under the temp path holding account.json; Write
        /// deletes both afterwards.
        /// </summary>
        private string WriteTokenToDisk(AccountInfoModel accountInfoModel)
        {
            var fileName = "account.json";
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(path);
            var accountFilePath = Path.Combine(path, fileName);
            string json = RestSharp.SimpleJson.SerializeObject(accountInfoModel);
            File.WriteAllText(accountFilePath, json);
            return accountFilePath;
        }

        /// <summary>
        /// Disposes the authorization context and message receiver passed to the constructor, so
        /// they must not be used after Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    authorizationContext.SafeDispose();
                    messageReceiver.SafeDispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
