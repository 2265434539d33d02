/*
 * Records the exit code of a named executable that starts as a child of a given parent process.
 * StartWatching hooks the process watcher's ProcessStarted event and starts the watcher for that
 * name and parent id. Each started process then gets exit notifications and an Exited handler that
 * stores its exit code. ExitCode therefore stays null until a watched process exits, and
 * afterwards it holds the code of whichever process exited last. Dispose releases the watcher
 * once.
 */
using System;

using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class AntivirusInstallerChildProcessWatcher : IAntivirusInstallerChildProcessWatcher, IDisposable
    {
        private readonly string executableName;
        private IProcessWatcher processWatcher;
        private bool disposed;

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public AntivirusInstallerChildProcessWatcher(string executableName, IProcessWatcher processWatcher)
        {
            this.executableName = executableName;
            this.processWatcher = processWatcher;
        }

        public int? ExitCode { get; private set; }

        public void StartWatching(uint parentProcessId)
        {
            logger.Value.Debug("Waiting for {0} to start...", executableName);

            // The handler is attached before Start so that a process reported as soon as watching
            // begins is not missed.
            processWatcher.ProcessStarted += OnProcessStarted;
            processWatcher.Start(executableName, parentProcessId);
        }

        public void StopWatching()
        {
            processWatcher.Stop();
        }

        private void OnProcessStarted(object sender, ProcessStartedEventArgs eventArgs)
        {
            var childProcess = eventArgs.Process;

            logger.Value.Debug("{0} started (PID {1}).", executableName, childProcess.Id);

            // Raising events is switched on before Exited is hooked so that the exit handler can
            // fire.
            childProcess.EnableRaisingEvents = true;
            childProcess.Exited += OnProcessExited;
        }

        private void OnProcessExited(object sender, EventArgs e)
        {
            // Senders that are not IProcess are ignored, and ExitCode keeps its previous value.
            if (sender is IProcess childProcess)
            {
                logger.Value.Debug("{0} exited with exit code {1} (PID {2}).", executableName, childProcess.ExitCode, childProcess.Id);

                ExitCode = childProcess.ExitCode;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The watcher is released only on the explicit Dispose path. The cast throws if
                // the injected watcher does not implement IDisposable. Setting the field to null
                // makes a second Dispose a no-op.
                if (disposing && processWatcher != null)
                {
                    ((IDisposable)processWatcher).Dispose();
                    processWatcher = null;
                }

                disposed = true;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
