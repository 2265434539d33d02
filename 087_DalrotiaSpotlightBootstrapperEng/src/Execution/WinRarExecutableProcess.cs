/*
 * Watches a started process for a child process with a configured executable file name, so that
 * the child's exit can be reported. Once the process is created, a timer polls its child processes
 * at the configured interval. When a matching child is found, polling stops, and the child's
 * Exited handler reports its exit code plus 1000 through TriggerExited. If the parent exits first,
 * or this object is disposed, the timer is disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    public class WinRarExecutableProcess : ExecutableProcess
    {
        /// <summary>
        /// A child exiting with code 3 is reported as 1003.
        /// </summary>
        private const int WinrarExitCodeOffset = 1000;
        private readonly int _childProcessesLookupIntervalMilliseconds;
        private readonly string _unpackedExecutableName;

        private Timer _lookupChildProcessesTimer;

        public WinRarExecutableProcess(IProcessFactory processFactory, string unpackedExecutableName, int childProcessesLookupIntervalMilliseconds)
            : base(processFactory)
        {
            _unpackedExecutableName = unpackedExecutableName;
            _childProcessesLookupIntervalMilliseconds = childProcessesLookupIntervalMilliseconds;
        }

        protected override void OnProcessCreated()
        {
            base.OnProcessCreated();

            // Replaces any timer left from an earlier created process, so that only one poll runs.
            _lookupChildProcessesTimer?.Dispose();
            _lookupChildProcessesTimer = new Timer(
                OnLookupChildProcessesInterval,
                null,
                _childProcessesLookupIntervalMilliseconds,
                _childProcessesLookupIntervalMilliseconds);
        }

        protected override void OnProcessExited(object sender, EventArgs args)
        {
            _lookupChildProcessesTimer?.Dispose();
            base.OnProcessExited(sender, args);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _lookupChildProcessesTimer?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void OnChildProcessExited(object sender, EventArgs e)
        {
            if (!(sender is IProcess childProcess))
            {
                return;
            }

            childProcess.Exited -= OnChildProcessExited;

            TriggerExited(childProcess.ExitCode + WinrarExitCodeOffset);
        }

        private void OnLookupChildProcessesInterval(object state)
        {
            var childProcessInstaller = Process?.GetChildProcesses()
                .FirstOrDefault(proc => proc.FilePath != null && Path.GetFileName(proc.FilePath).Equals(_unpackedExecutableName));

            if (childProcessInstaller == null)
            {
                return;
            }

            _lookupChildProcessesTimer?.Dispose();

            childProcessInstaller.Exited += OnChildProcessExited;
        }
    }
}
