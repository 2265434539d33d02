/*
 * Listens on a named CoreFoundation message port and raises MessageReceived for each incoming
 * message.
 */
using System;
using CoreFoundation;
using Foundation;


namespace Dalrotia.Connect.Installer
{
	public class AppInstallerMessageReceiver : IAppInstallerMessageReceiver
	{
		private bool disposed;
		private CFMessagePort messagePort;

		public AppInstallerMessageReceiver()
		{

		}

		public event EventHandler<AppInstallerMessageReceivedEventArgs> MessageReceived;

		public void Open(string channel)
		{
			this.messagePort = CFMessagePort.CreateLocalPort(
				channel,
				(type, data) => {
					// The port's message id is cast straight to AppInstallerMessageType and the
					// data converted to text; returning null sends no reply.
					this.MessageReceived?.Invoke(this, new AppInstallerMessageReceivedEventArgs((AppInstallerMessageType)type, data.ToString()));
					return null;
				},
				null);

			var source = this.messagePort.CreateRunLoopSource();
			// With the source on the main run loop in common modes, MessageReceived handlers run
			// on the main thread.
			CFRunLoop.Main.AddSource(source, CFRunLoop.ModeCommon);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if (this.messagePort != null)
					{
						this.messagePort.Dispose();
						this.messagePort = null;
					}
				}

				this.disposed = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}
	}
}
