/*
 * Runs the system installer command on a package and relays the run through a message sender. It
 * sends a start message, then one message per output line, then the exit code as text. Execute
 * blocks until the process has ended.
 */
using System.Diagnostics;

namespace Dalrotia.Connect.Installer.Deployment.App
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
            var process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.FileName = "installer";
            // Backslashes are doubled before quotes are escaped, so the backslash added before a
            // quote is not doubled again; a path a"b becomes a\"b. A null path gives empty quotes.
            var escapedPath = path?.Replace("\\", "\\\\").Replace("\"", "\\\"");
            process.StartInfo.Arguments = $"-verboseR -pkg \"{escapedPath}\" -target //";
            process.Start();
            messageSender.Send(AppInstallerMessageType.ProcessStart, string.Empty);

            // ReadLine returns null at end of output. The loop then polls HasExited until the
            // process is gone, and only then reads the exit code.
            while (true)
            {
                string line = process.StandardOutput.ReadLine();
                if (line != null)
                {
                    messageSender.Send(AppInstallerMessageType.InstallerOutput, line);
                    continue;
                }

                if (process.HasExited)
                    break;
            }

            messageSender.Send(AppInstallerMessageType.ProcessExited, process.ExitCode.ToString());
        }
    }
}
