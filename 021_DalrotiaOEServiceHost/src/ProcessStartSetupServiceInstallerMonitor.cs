/*
 * Reports the exit code of a setup process found by the process watcher instead of the exit code
 * of the launched process. Start keeps the base exit hook, then starts the watcher with the setup
 * process name and the launched process id. Each process the watcher reports gets an exit handler
 * that raises InstallationFinished with that process's exit code.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;

    using Dalrotia.OE.WinCore.Interface;

    public class ProcessStartSetupServiceInstallerMonitor : DefaultServiceInstallerMonitor
    {
        private readonly string setupProcessName;
        private readonly IProcessWatcher processWatcher;

        public ProcessStartSetupServiceInstallerMonitor(IProcessWatcher processWatcher, string setupProcessName)
            : base()
        {
            this.processWatcher = processWatcher;
            this.setupProcessName = setupProcessName;
        }

        public override void Start(IProcess process, string pathToSetup)
        {
            base.Start(process, pathToSetup);

            var processId = (uint)process.Id;
            this.processWatcher.ProcessStarted += this.ProcessStarted;
            this.processWatcher.Start(this.setupProcessName, processId);
        }

        /// <summary>
        /// Overriding with an empty body cancels the base behaviour of raising InstallationFinished
        /// when the launched process exits.
        /// </summary>
        protected override void OnProcessOnExited(object sender, EventArgs eventArgs)
        {
            // ignore mother process exit event
            // use process watcher to manage exit of child instance
        }

        private void ProcessStarted(object sender, ProcessStartedEventArgs e)
        {
            var process = e.Process;
            if (process == null)
            {
                return;
            }

            // No Dispose() because this only releases a handle and we still need it in GetExitCode()
            process.EnableRaisingEvents = true;
            process.Exited += this.SetupProcessExited;
        }

        private void SetupProcessExited(object sender, EventArgs e)
        {
            var setupInstance = sender as IProcess;
            if (setupInstance == null)
            {
                return;
            }

            // ExitCode is read directly here, without the -1 fallback that GetExitCode provides.
            this.FireInstallationFinishedEvent(setupInstance.ExitCode);
        }
    }
}
