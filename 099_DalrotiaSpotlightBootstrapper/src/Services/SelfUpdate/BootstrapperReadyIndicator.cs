/*
 * Blocks until another process with the same name as the entry assembly shows a main window and
 * reaches input idle, or until a timeout passes. WaitReady polls processes by name and leaves out
 * its own process by Id. When none is found it sleeps for SleepDelay and looks again. When some
 * are found, it checks only those that have a main window handle and waits for each one's input
 * idle, stopping at the first that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Services.SelfUpdate
{
    [ExportEx(typeof(IBootstrapperReadyIndicator))]
    public class BootstrapperReadyIndicator : IBootstrapperReadyIndicator
    {
        private readonly IProcessFactory _processFactory;
        private readonly ILogger _logger = LoggerFactory.GetLogger<BootstrapperReadyIndicator>();

        public BootstrapperReadyIndicator(IProcessFactory processFactory)
        {
            _processFactory = processFactory;
        }

        /// <summary>
        /// Poll interval in milliseconds used while no other process with the name exists yet; the
        /// default is 250.
        /// </summary>
        public int SleepDelay { get; set; } = 250;

        public bool WaitReady(TimeSpan timeout)
        {
            var currentProcess = _processFactory.GetCurrent();
            // Elapsed time is measured from this UTC start, so changes to the local clock do not
            // affect the timeout.
            var startTime = DateTime.UtcNow;
            while (!IsTimeoutReached(startTime, timeout))
            {
                // A fresh list is fetched on every pass, so a process that appears later during
                // the wait is still found.
                var existingProcesses = _processFactory.GetByName(BootstrapperProcessName).Where(p => p.Id != currentProcess.Id).ToList();
                if (!existingProcesses.Any())
                {
                    Sleep();
                    continue;
                }

                // Each input-idle wait is also given the full timeout, not the time that remains.
                if (WaitUiReady(existingProcesses, timeout))
                {
                    _logger.Info("Bootstrapper process is ready");
                    return true;
                }
            }

            _logger.Warn("Wait timeout reached");
            return false;
        }

        private static bool IsTimeoutReached(DateTime startTime, TimeSpan timeout)
        {
            // The check is strict: the timeout counts as reached only once elapsed time is greater
            // than it.
            return (DateTime.UtcNow - startTime).TotalMilliseconds > timeout.TotalMilliseconds;
        }

        /// <summary>
        /// Taken from the entry assembly's file name without its extension, so a file named
        /// Setup.exe gives Setup. A null entry assembly gives an empty name.
        /// </summary>
        private static string BootstrapperProcessName => System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? string.Empty);

        private void Sleep() => System.Threading.Thread.Sleep(SleepDelay);

        private bool ProcessHasUi(IProcess process)
        {
            try
            {
                // A process whose handle or state cannot be read counts as having no window and is
                // skipped.
                return process.MainWindowHandle != IntPtr.Zero;
            }
            catch (Exception e)
            {
                _logger.Trace("Failed to check if process has UI: " + e.Message);
                return false;
            }
        }

        private bool WaitUiReady(IProcess process, TimeSpan timeout)
        {
            try
            {
                // An exception is logged and treated as not ready, which lets the next candidate
                // or the next poll be tried.
                return process.WaitForInputIdle(timeout);
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to wait for process idle: " + e.Message);
                return false;
            }
        }

        private bool WaitUiReady(IEnumerable<IProcess> processes, TimeSpan timeout)
        {
            var result = false;
            foreach (IProcess process in processes.Where(ProcessHasUi))
            {
                // The check comes before the wait, so the loop stops on the iteration after the
                // first success, and any remaining processes are not waited on.
                if (result)
                {
                    break;
                }

                result = WaitUiReady(process, timeout);
            }

            return result;
        }
    }
}
