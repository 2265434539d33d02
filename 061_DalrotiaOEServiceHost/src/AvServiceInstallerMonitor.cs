/*
 * Extends the default installer monitor to follow the child processes of an antivirus setup and
 * combine their exit codes into one result. Start uses the file size to decide whether the
 * launched setup is a webloader. For a webloader, it watches for avwebloader.exe under the
 * launched process, and that process's start begins a watch for presetup.exe under the webloader.
 * Otherwise it watches for presetup.exe directly under the launched process. Exit handlers store
 * each child's code in nullable fields; when the top process exits, OnProcessOnExited combines
 * them once and fires the finished event.
 */
using System;
using System.Diagnostics;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class AvServiceInstallerMonitor : DefaultServiceInstallerMonitor, IDisposable
    {
        private const string WebloaderName = "avwebloader.exe";
        private const string SetupName = "presetup.exe";
        /// <summary>
        /// The offsets keep the sources apart: a presetup exit code of 5 is reported as 2005, and a
        /// webloader exit code of 5 as 1005.
        /// </summary>
        public static readonly int AvSetupExitCodeDelta = 2000;
        public static readonly int WebloaderExitCodeDelta = 1000;

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IAntivirusSetupDistinguisher antivirusSetupDistinguisher;
        private IProcessWatcher avwebloaderProcessWatcher;
        private IProcessWatcher avsetupProcessWatcher;
        /// <summary>
        /// Null means no exit of that child has been recorded.
        /// </summary>
        private int? avwebloaderExitCode;
        private int? avsetupExitCode;
        /// <summary>
        /// The exit code of the process passed to Start, used when no child code takes priority.
        /// </summary>
        private int sfxExitCode;
        private bool disposed;

        public AvServiceInstallerMonitor(IProcessWatcher avwebloaderProcessWatcher,
                                         IProcessWatcher avsetupProcessWatcher,
                                         IAntivirusSetupDistinguisher antivirusSetupDistinguisher)
        {
            this.avwebloaderProcessWatcher = avwebloaderProcessWatcher;
            this.avsetupProcessWatcher = avsetupProcessWatcher;
            this.antivirusSetupDistinguisher = antivirusSetupDistinguisher;
        }

        protected override void OnProcessOnExited(object sender, EventArgs eventArgs)
        {
            var process = sender as IProcess;
            this.sfxExitCode = this.GetExitCode(process);

            int avExitCode = GetAvExitCode();
            FireInstallationFinishedEvent(avExitCode);

            // The watchers are stopped only after the finished event has fired.
            this.avwebloaderProcessWatcher.Stop();
            this.avsetupProcessWatcher.Stop();
        }

        private int GetAvExitCode()
        {
            // The priority is a nonzero presetup code first, then any webloader code including 0,
            // then the top process's code. For example, setup 0, webloader 3 and top 7 give 1003;
            // no child codes and top 7 give 7.
            if (this.avsetupExitCode != null && avsetupExitCode != 0)
            {
                return AvSetupExitCodeDelta + avsetupExitCode.Value;
            }

            if (this.avwebloaderExitCode != null)
            {
                return WebloaderExitCodeDelta + avwebloaderExitCode.Value;
            }

            return this.sfxExitCode;
        }

        public override void Start(IProcess process, string pathToSetup)
        {
            base.Start(process, pathToSetup);

            // The launched process's id becomes the parent id the watchers look under.
            var parentProcessId = (uint)process.Id;

            if (this.antivirusSetupDistinguisher.IsWebloader(pathToSetup))
            {
                this.StartWatchingAvWebloader(parentProcessId);
            }
            else
            {
                this.StartWatchingAvSetup(parentProcessId);
            }
        }

        private void StartWatchingAvSetup(uint parentProcessId)
        {
            this.logger.Value.Debug("Waiting for setup to start...");
            this.avsetupProcessWatcher.ProcessStarted += this.OnAvSetupStarted;
            this.avsetupProcessWatcher.Start(SetupName, parentProcessId);
        }

        private void OnAvWebloaderStarted(object sender, ProcessStartedEventArgs eventArgs)
        {
            var avProcess = eventArgs.Process;
            this.logger.Value.Debug("Webloader process started (PID {0}).", avProcess.Id);
            // Presetup is expected as a child of the webloader, not of the launched process.
            this.StartWatchingAvSetup((uint)avProcess.Id);

            avProcess.EnableRaisingEvents = true;
            avProcess.Exited += this.OnWebloaderProcessOnExited;
        }

        private void StartWatchingAvWebloader(uint parentProcessId)
        {
            this.logger.Value.Debug("Waiting for webloader to start...");
            this.avwebloaderProcessWatcher.ProcessStarted += this.OnAvWebloaderStarted;
            this.avwebloaderProcessWatcher.Start(WebloaderName, parentProcessId);
        }

        private void OnAvSetupStarted(object sender, ProcessStartedEventArgs eventArgs)
        {
            var avProcess = eventArgs.Process;
            this.logger.Value.Debug("Setup process started (PID {0}).", avProcess.Id);
            avProcess.EnableRaisingEvents = true;
            avProcess.Exited += this.OnAvSetupProcessOnExited;
        }

        private void OnAvSetupProcessOnExited(object sender, EventArgs e)
        {
            var p = sender as IProcess;
            // Senders that are not an IProcess are ignored, which leaves the stored code null.
            if (p != null)
            {
                this.logger.Value.Debug("Setup process exited with exit code {0} (PID {1}).", p.ExitCode, p.Id);
                this.avsetupExitCode = p.ExitCode;
            }
        }

        private void OnWebloaderProcessOnExited(object sender, EventArgs e)
        {
            var p = sender as IProcess;
            if (p != null)
            {
                this.logger.Value.Debug("Webloader process exited with exit code {0} (PID {1}).", p.ExitCode, p.Id);
                this.avwebloaderExitCode = p.ExitCode;
            }
        }

        /// <summary>
        /// Releases the two watchers once when disposing is true and clears the fields; the
        /// disposed flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.avwebloaderProcessWatcher != null)
                    {
                        this.avwebloaderProcessWatcher.Dispose();
                        this.avwebloaderProcessWatcher = null;
                    }

                    if (this.avsetupProcessWatcher != null)
                    {
                        this.avsetupProcessWatcher.Dispose();
                        this.avsetupProcessWatcher = null;
                    }
                }

                this.disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
