/*
 * Reports installation completion from a setup process that the watcher detects, rather than from
 * the launched process. Start runs the base logic, then hands the watcher the configured setup
 * name and the launched process's id. Each process the watcher reports gets an exit handler that
 * fires the installation-finished event with that process's exit code. Exit of the launched
 * process stops the watcher.
 */
using System;
using System.Diagnostics;
using Dalrotia.OE.WinCore.Interface;
namespace Dalrotia.OE.ServiceHost
{
    public class ProcessStartSetupServiceInstallerMonitor : DefaultServiceInstallerMonitor
    {
        private readonly string setupProcessName;
        private readonly IProcessWatcher processWatcher;

        public ProcessStartSetupServiceInstallerMonitor(IProcessWatcher processWatcher, string setupProcessName)
        {
            this.processWatcher = processWatcher;
            this.setupProcessName = setupProcessName;
        }

        public override void Start(IProcess process, string pathToSetup)
        {
            base.Start(process, pathToSetup);

            var pid = (uint)process.Id;
            // The handler is attached before the watcher starts, so a setup process reported at
            // once is not missed.
            this.processWatcher.ProcessStarted += this.ProcessStarted;
            this.processWatcher.Start(this.setupProcessName, pid);
        }

        /// <summary>
        /// The base handler is not called here; only the watcher is stopped.
        /// </summary>
        protected override void OnProcessOnExited(object sender, EventArgs eventArgs)
        {
            this.processWatcher.Stop();
        }

        private void ProcessStarted(object sender, ProcessStartedEventArgs e)
        {
            var processStartedEventArgs = e.Process;
            if (processStartedEventArgs == null)
                return;
            
            // As with Process, Exited is raised only when this flag is set.
            processStartedEventArgs.EnableRaisingEvents = true;
            processStartedEventArgs.Exited += this.SetupProcessExited;
        }

        private void SetupProcessExited(object sender, EventArgs e)
        {
            var process = sender as IProcess;
            if (process == null)
                return;

            // The setup process's exit code becomes the installation result.
            this.FireInstallationFinishedEvent(process.ExitCode);
        }
    }
}
