/*
 * An exception carrying an InstallationError; AppInstaller treats OperationCanceled as a
 * cancellation and any other value as an error.
 */
using System;


namespace Dalrotia.Connect.Installer
{
	public class InstallationException : Exception
	{
		public InstallationException(string message, InstallationError installationError)
			: base(message)
		{
			this.InstallationError = installationError;
		}

		public InstallationError InstallationError
		{
			get;
			private set;
		}
	}
}
