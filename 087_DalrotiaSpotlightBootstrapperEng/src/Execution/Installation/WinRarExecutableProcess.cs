/*
 * Runs a process and, once it is created, polls that process's children on a timer until one whose
 * file name matches the configured unpacked executable appears. Polling then stops and that
 * child's exit is reported through the base exit trigger, with its exit code shifted by a fixed
 * offset. When the parent exits or the object is disposed, the timer is disposed before the base
 * handling runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    public class WinRarExecutableProcess : ExecutableProcess
    {
        /// <summary>
        /// Added to the child's exit code, so a child exit code of 2 is reported as 1002.
        /// </summary>
        private const int WinrarExitCodeOffset = 1000;
        private readonly int _childProcessesLookupIntervalMilliseconds;
        private readonly string _unpackedExecutableName;

        private Timer _lookupChildProcessesTimer;

        public WinRarExecutableProcess(IProcessFactory processFactory, IClock clock, string unpackedExecutableName,
            int childProcessesLookupIntervalMilliseconds)
            : base(processFactory, clock)
        {
            _unpackedExecutableName = unpackedExecutableName;
            _childProcessesLookupIntervalMilliseconds = childProcessesLookupIntervalMilliseconds;
        }

        protected override void OnProcessCreated()
        {
            base.OnProcessCreated();

            // Drops any timer from an earlier creation so only one poller runs.
            _lookupChildProcessesTimer?.Dispose();

            _lookupChildProcessesTimer = new Timer(
                OnLookupChildProcessesInterval, null, _childProcessesLookupIntervalMilliseconds,
                _childProcessesLookupIntervalMilliseconds);
        }

        protected override void OnProcessExited(object sender, EventArgs args)
        {
            _lookupChildProcessesTimer?.Dispose();
            base.OnProcessExited(sender, args);
        }

        private void OnChildProcessExited(object sender, EventArgs e)
        {
            if (!(sender is IProcess p)) return;

            // Unsubscribing first keeps a repeated exit event from reporting twice.
            p.Exited -= OnChildProcessExited;

            TriggerExited(p.ExitCode + WinrarExitCodeOffset);
        }

        private void OnLookupChildProcessesInterval(object state)
        {
            // Process may still be null, giving no match; the file name comparison is exact and
            // case-sensitive.
            var childProcess = Process?.GetChildProcesses().FirstOrDefault(proc =>
                proc.FilePath != null && Path.GetFileName(proc.FilePath).Equals(_unpackedExecutableName));

            if (childProcess == null) return;

            // Polling stops before subscribing so later ticks do not attach the handler again.
            _lookupChildProcessesTimer?.Dispose();

            childProcess.Exited += OnChildProcessExited;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _lookupChildProcessesTimer?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
