/*
 * Runs the system installer tool on a package and relays its start, each output line and its exit
 * code through the message sender.
 */
using System;
using System.Diagnostics;


namespace Dalrotia.Connect.Installer
{
	public class InstallerExecuter
	{
		private readonly IAppInstallerMessageSender messageSender;

		public InstallerExecuter(IAppInstallerMessageSender messageSender)
		{
			this.messageSender = messageSender;
		}

		public void Execute(string path)
		{
			// Backslashes are doubled before quotes are escaped, so the added backslashes are not
			// doubled again; a null path becomes empty.
			var escapedPath = (path ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
			var process = new Process();
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.FileName = "installer";
			process.StartInfo.Arguments = string.Format("-verboseR -pkg \"{0}\" -target //", escapedPath);
			process.Start();
			this.messageSender.Send(AppInstallerMessageType.ProcessStart, string.Empty);

			while (true)
			{
				string line = process.StandardOutput.ReadLine();
				if (line != null) {
					this.messageSender.Send(AppInstallerMessageType.InstallerOutput, line);
				}
				else if (process.HasExited) {
					break;
				}
			}

			// The exit code is sent as text, for the receiving side to parse.
			this.messageSender.Send(AppInstallerMessageType.ProcessExited, process.ExitCode.ToString());
		}
	}
}
