/*
 * Carries one message from the installer channel: its type, taken from the port's message id, and
 * its text payload, such as an output line or an exit code.
 */
using System;

namespace Dalrotia.Connect.Installer
{
	public class AppInstallerMessageReceivedEventArgs : EventArgs
	{
		public AppInstallerMessageReceivedEventArgs(AppInstallerMessageType messageType, string messageData)
		{
			this.MessageData = messageData;
			this.MessageType = messageType;
		}

		public AppInstallerMessageType MessageType
		{
			get;
			private set;
		}

		public string MessageData
		{
			get;
			private set;
		}
	}
}
