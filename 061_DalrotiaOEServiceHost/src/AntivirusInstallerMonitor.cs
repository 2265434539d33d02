/*
 * Reports one exit code for an installer process whose service identifier is "antivirus",
 * combining the launched process's exit code with the codes seen by child process watchers. Start
 * attaches the base exit handling and then starts every watcher with the launched process id. When
 * that process exits, its stored exit code and the watchers' codes are merged into one code, the
 * finished event fires, and only then are the watchers stopped. Dispose releases the watchers and
 * empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.ServiceHost
{
    public class AntivirusInstallerMonitor : DefaultServiceInstallerMonitor, IDisposable
    {
        /// <summary>
        /// Added to the first nonzero child exit code, so a child exit code of 5 is reported as
        /// 2005.
        /// </summary>
        public static readonly int AvSetupExitCodeDelta = 2000;
        private readonly List<IAntivirusInstallerChildProcessWatcher> childProcessWatchers;

        private int sfxExitCode = 0;
        private bool disposed;

        public AntivirusInstallerMonitor(params IAntivirusInstallerChildProcessWatcher[] antivirusInstallerChildProcessWatchers)
        {
            childProcessWatchers = antivirusInstallerChildProcessWatchers.ToList();
        }

        protected override void OnProcessOnExited(object sender, EventArgs eventArgs)
        {
            var process = sender as WinCore.Interface.IProcess;
            sfxExitCode = GetExitCode(process);

            int avExitCode = GetAvExitCode();

            FireInstallationFinishedEvent(avExitCode);

            // Watchers are stopped only after the event has fired, so their exit codes are read
            // while they are still watching.
            childProcessWatchers.ForEach(w => w.StopWatching());
        }

        private int GetAvExitCode()
        {
            // Watchers are checked in constructor order and those without an exit code are
            // skipped, so the first nonzero code wins; with the factory's order a nonzero
            // presetup.exe code takes precedence over setup.exe.
            foreach (var code in childProcessWatchers.Where(c => c.ExitCode.HasValue).Select(c => c.ExitCode.Value))
            {
                if (code != 0)
                {
                    return AvSetupExitCodeDelta + code;
                }
            }

            // No recorded child code was nonzero, so the launched process's own code is used,
            // which is -1 if it could not be read.
            return sfxExitCode;
        }

        public override void Start(WinCore.Interface.IProcess process, string pathToSetup)
        {
            base.Start(process, pathToSetup);

            // The process id is converted to uint and passed to every watcher as the parent id.
            uint parentProcessId = (uint) process.Id;

            childProcessWatchers.ForEach(w => w.StartWatching(parentProcessId));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    foreach (var iChildProcessWatcher in childProcessWatchers)
                    {
                        iChildProcessWatcher.Dispose();
                    }

                    childProcessWatchers.Clear();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
