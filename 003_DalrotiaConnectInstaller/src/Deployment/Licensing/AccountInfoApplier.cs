/*
 * Runs a preconfigured external process and logs its command line, each output line and its exit
 * code at debug level. Apply blocks until the process exits.
 */
using System.Diagnostics;

namespace Dalrotia.Connect.Installer.Deployment.Licensing
{
    public class AccountInfoApplier : IAccountInfoApplier
    {
        private readonly ProcessStartInfo startInfo;

        public AccountInfoApplier(ProcessStartInfo startInfo)
        {
            this.startInfo = startInfo;
        }

        public void Apply()
        {
            // The given ProcessStartInfo is used directly, so the settings below also change the
            // caller's object. Redirecting output is what lets the read loop see each line.
            var process = new Process { StartInfo = startInfo };
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();

            Logger.Instance.Debug(
                $"Start {process.StartInfo.FileName} {process.StartInfo.Arguments} -> process id: {process.Id}");

            while (true)
            {
                string line = process.StandardOutput.ReadLine();
                if (line != null)
                {
                    Logger.Instance.Debug($"Process {process.Id} output: {line}");
                    continue;
                }

                if (process.HasExited)
                    break;
            }

            // The exit code is only logged; Apply returns nothing and does not throw on a failing
            // code.
            Logger.Instance.Debug($"Process {process.Id} exitcode: {process.ExitCode}");
        }
    }
}
