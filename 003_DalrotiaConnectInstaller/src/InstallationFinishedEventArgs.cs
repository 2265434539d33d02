/*
 * Holds the outcome, numeric code and message of an installation; AppInstaller passes a null
 * message on success and Int32.MinValue when the exit code cannot be parsed.
 */
using System;


namespace Dalrotia.Connect.Installer
{
	public class InstallationFinishedEventArgs : EventArgs
	{
		public InstallationFinishedEventArgs(InstallationResult result, int errorCode, string errorMessage)
		{
			ErrorMessage = errorMessage;
			ErrorCode = errorCode;
			Result = result;
		}

		public InstallationResult Result
		{
			get;
			private set;
		}

		public int ErrorCode
		{
			get;
			private set;
		}

		public string ErrorMessage
		{
			get;
			private set;
		}
	}
}
