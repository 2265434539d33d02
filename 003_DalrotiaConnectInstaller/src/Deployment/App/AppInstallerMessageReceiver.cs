/*
 * Listens on a named local Core Foundation message port and raises MessageReceived for each
 * message, casting the message id to AppInstallerMessageType and turning the data into text. Open
 * must run before any message can arrive, and Close or Dispose tears the port down.
 */
using System;
using CFMessagePort = CoreFoundation.CFMessagePort;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public class AppInstallerMessageReceiver : IAppInstallerMessageReceiver, IDisposable
    {
        private bool disposed;
        private CFMessagePort messagePort;
        private CoreFoundation.CFRunLoopSource runLoopSource;
        public event EventHandler<AppInstallerMessageReceivedEventArgs> MessageReceived;

        public void Open(string channel)
        {
            // The callback only raises the event and returns no reply data to the sender.
            messagePort = CFMessagePort.CreateLocalPort(channel, (type, data) =>
            {
                MessageReceived?.Invoke(this, new AppInstallerMessageReceivedEventArgs((AppInstallerMessageType) type, data.ToString()));
                return null;
            }, null);

            runLoopSource = messagePort.CreateRunLoopSource();
            // Scheduling the source on the main run loop in common modes means messages, and so
            // MessageReceived, are handled on the main thread.
            CoreFoundation.CFRunLoop.Main.AddSource(runLoopSource, CoreFoundation.CFRunLoop.ModeCommon);
        }

        /// <summary>
        /// Removes the source from the run loop before disposing it. Each field is nulled
        /// afterwards, so repeat calls do nothing.
        /// </summary>
        public void Close()
        {
            if (runLoopSource != null)
            {
                CoreFoundation.CFRunLoop.Main.RemoveSource(runLoopSource, CoreFoundation.CFRunLoop.ModeCommon);
                runLoopSource.Dispose();
                runLoopSource = null;
            }

            if (messagePort != null)
            {
                messagePort.Dispose();
                messagePort = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Close();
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
