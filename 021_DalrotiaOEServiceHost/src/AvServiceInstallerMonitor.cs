/*
 * Watches an antivirus installer run and turns the exit codes of its child processes into one
 * result code. Start hands the installer process to the base monitor, then watches for either the
 * webloader or the setup executable, using the installer's process id as the parent id. When the
 * webloader appears, the setup watch is moved under the webloader's id instead. Each child's exit
 * code is stored in a nullable field as it exits. When the installer itself exits, those fields
 * are combined into one offset code, the installation-finished event fires and both watchers stop.
 */
using System;
using Dalrotia.OE.WinCore.Interface;


namespace Dalrotia.OE.ServiceHost
{
    public class AvServiceInstallerMonitor : DefaultServiceInstallerMonitor, IDisposable
    {
        /// <summary>
        /// Offset added to a nonzero setup exit code, so callers can tell setup failures from
        /// webloader results (1000 range) and plain installer codes.
        /// </summary>
        public static readonly int AvSetupExitCodeDelta = 2000;
        const string WebloaderName = "avwebloader.exe";
        const string SetupName = "presetup.exe";

        private readonly IAntivirusSetupDistinguisher antivirusSetupDistinguisher;
        private IProcessWatcher avwebloaderProcessWatcher;
        private IProcessWatcher avsetupProcessWatcher;

        /// <summary>
        /// Null until the matching child process has exited; GetAvExitCode uses HasValue to tell
        /// "never ran or still running" from a real code.
        /// </summary>
        private int? avwebloaderExitCode;
        private int? avsetupExitCode;

        /// <summary>
        /// Exit code of the installer process itself, read from the base monitor when that process
        /// exits; it is the fallback when neither child reported.
        /// </summary>
        private int sfxExitCode;
        public static readonly int WebloaderExitCodeDelta = 1000;

        private bool disposed;

        public AvServiceInstallerMonitor(IProcessWatcher avwebloaderProcessWatcher, IProcessWatcher avsetupProcessWatcher, IAntivirusSetupDistinguisher antivirusSetupDistinguisher)
        {
            this.avwebloaderProcessWatcher = avwebloaderProcessWatcher;
            this.avsetupProcessWatcher = avsetupProcessWatcher;
            this.antivirusSetupDistinguisher = antivirusSetupDistinguisher;
        }

        /// <summary>
        /// The result code must be computed before the watchers are stopped, so any child exit
        /// codes already recorded are included.
        /// </summary>
        protected override void OnProcessOnExited(object sender, EventArgs eventArgs)
        {
            var process = sender as IProcess;

            // The sender is cast with as, so a sender that is not an IProcess reaches GetExitCode
            // as null.
            this.sfxExitCode = base.GetExitCode(process);

            int exitCode = this.GetAvExitCode();

            this.FireInstallationFinishedEvent(exitCode);

            this.avwebloaderProcessWatcher.Stop();
            this.avsetupProcessWatcher.Stop();
        }

        /// <summary>
        /// Picks one code by priority: a nonzero setup code, then any webloader code, then the
        /// installer's own code. Example: setup exits 5 gives 2005; setup exits 0 and webloader
        /// exits 3 gives 1003; no child codes and installer exits 7 gives 7.
        /// </summary>
        int GetAvExitCode()
        {
            // A setup code of 0 counts as success and falls through, so the webloader code or
            // installer code decides the result.
            if (this.avsetupExitCode.HasValue && this.avsetupExitCode != 0)
            {
                return AvSetupExitCodeDelta + this.avsetupExitCode.Value;
            }

            if (this.avwebloaderExitCode.HasValue)
            {
                return WebloaderExitCodeDelta + this.avwebloaderExitCode.Value;
            }

            return this.sfxExitCode;
        }


        /// <summary>
        /// Base start runs first; then the setup path decides whether the installer launches the
        /// webloader or launches setup directly.
        /// </summary>
        public override void Start(IProcess process, string pathToSetup)
        {
            base.Start(process, pathToSetup);

            // The installer's id becomes the parent id for the first watcher; the cast to uint
            // matches the watcher's parameter type.
            uint parentProcessId = (uint)process.Id;

            if (this.antivirusSetupDistinguisher.IsWebloader(pathToSetup))
            {
                this.StartWatchingAvWebloader(parentProcessId);
            }
            else
            {
                this.StartWatchingAvSetup(parentProcessId);
            }

        }

        void StartWatchingAvSetup(uint parentProcessId)
        {
            this.avsetupProcessWatcher.ProcessStarted += this.OnAvSetupStarted;
            this.avsetupProcessWatcher.Start(SetupName, parentProcessId);
        }

        /// <summary>
        /// The webloader is the parent of setup in this chain, so setup is watched under the
        /// webloader's id rather than the installer's.
        /// </summary>
        void OnAvWebloaderStarted(object sender, ProcessStartedEventArgs eventArgs)
        {
            var process = eventArgs.Process;
            this.StartWatchingAvSetup((uint)process.Id);
            // EnableRaisingEvents must be set before relying on Exited, or the exit handler is not
            // raised.
            process.EnableRaisingEvents = true;
            process.Exited += this.OnWebloaderProcessOnExited;
        }

        void StartWatchingAvWebloader(uint parentProcessId)
        {
            this.avwebloaderProcessWatcher.ProcessStarted += this.OnAvWebloaderStarted;
            this.avwebloaderProcessWatcher.Start(WebloaderName, parentProcessId);
        }

        /// <summary>
        /// Only subscribes to exit; the setup exit code is captured later in
        /// OnAvSetupProcessOnExited.
        /// </summary>
        void OnAvSetupStarted(object sender, ProcessStartedEventArgs eventArgs)
        {
            var process = eventArgs.Process;
            process.EnableRaisingEvents = true;
            process.Exited += this.OnAvSetupProcessOnExited;
        }

        /// <summary>
        /// Records the exit code only when the sender really is an IProcess; otherwise
        /// avsetupExitCode stays null and GetAvExitCode skips it.
        /// </summary>
        void OnAvSetupProcessOnExited(object sender, EventArgs e)
        {
            var process = sender as IProcess;
            if (process != null)
            {
                this.avsetupExitCode = process.ExitCode;
            }
        }

        void OnWebloaderProcessOnExited(object sender, EventArgs e)
        {
            var process = sender as IProcess;
            if (process != null)
            {
                this.avwebloaderExitCode = process.ExitCode;
            }
        }

        /// <summary>
        /// The disposed flag makes repeated calls no-ops; watchers are released only on the
        /// explicit Dispose path and nulled so they are not disposed twice.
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
