/*
 * Performs a copy that needs administrator rights by starting this same executable elevated with a
 * copyFile command. It waits for the elevated process to report back over a message channel named
 * by a fresh GUID. The receiver is owned by this client and disposed with it, so one client can
 * serve several Copy calls before Dispose.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.Security;

namespace Dalrotia.Connect.Installer.Utility
{
    /// <summary>Copies a file with administrator rights through an elevated copyFile run of this program.</summary>
    public class ElevatedCopyClient : IElevatedCopyClient, IDisposable
    {
        private readonly IAuthorizationContext authorizationContext;
        private readonly IAppInstallerMessageReceiver messageReceiver;

        public ElevatedCopyClient(IAuthorizationContext authorizationContext, IAppInstallerMessageReceiver messageReceiver)
        {
            this.authorizationContext = authorizationContext;
            this.messageReceiver = messageReceiver;
        }

        /// <summary>
        /// How long Copy waits for the finish message; the default is 30 seconds.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Throws InstallationException when rights are refused, the copy fails or no answer comes in time.</summary>
        public void Copy(string sourcePath, string destinationPath)
        {
            // Each call uses a fresh channel name, so messages from an earlier or parallel copy on
            // another channel do not reach this wait.
            var channel = Guid.NewGuid().ToString();
            // Set from the message handler on the receiver's thread and read after the wait; null
            // when no finish message came.
            string result = null;
            using (var finished = new ManualResetEvent(false))
            {
                // Other message types are ignored; the first FileCopyFinished message decides the
                // result.
                EventHandler<AppInstallerMessageReceivedEventArgs> onMessage = (sender, e) =>
                {
                    if (e.MessageType != AppInstallerMessageType.FileCopyFinished) return;
                    result = e.MessageData;
                    finished.Set();
                };
                // Subscribing and opening the channel before starting the elevated process ensures
                // a fast reply cannot arrive before anyone is listening.
                messageReceiver.MessageReceived += onMessage;
                messageReceiver.Open(channel);
                try
                {
                    // The elevated process gets the command, both paths and the channel as
                    // command-line switches, and must answer on that channel.
                    authorizationContext.StartElevatedProcess(Process.GetCurrentProcess().MainModule.FileName, new[]
                    {
                        "-command=\"copyFile\"", $"-source=\"{sourcePath}\"", $"-destination={destinationPath}", $"-channel={channel}"
                    });
                    // A missing answer is reported as an authorization failure, the same error as
                    // a failed copy.
                    if (!finished.WaitOne(Timeout))
                        throw new InstallationException("Elevated copy timed out.", InstallationError.AuthorizationFailed);
                }
                finally
                {
                    // Unsubscribing before the using block disposes the event keeps a late message
                    // from setting a disposed event.
                    messageReceiver.MessageReceived -= onMessage;
                }
            }

            // Only the exact string "SUCCESS" counts; any other message data, or none, becomes
            // part of the error text.
            if (result != "SUCCESS")
                throw new InstallationException("Elevated copy failed: " + result, InstallationError.AuthorizationFailed);
        }

        public void Dispose()
        {
            // Disposes the receiver passed in, so the caller must not use it after this client is
            // disposed.
            messageReceiver.SafeDispose();
        }
    }
}
