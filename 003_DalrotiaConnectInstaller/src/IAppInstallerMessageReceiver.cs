/*
 * Contract for opening a channel by name and raising MessageReceived with installer messages.
 */
using System;

namespace Dalrotia.Connect.Installer
{
	public interface IAppInstallerMessageReceiver
	{
        event EventHandler<Deployment.App.AppInstallerMessageReceivedEventArgs> MessageReceived;

		void Open(string channel);
	}
}
