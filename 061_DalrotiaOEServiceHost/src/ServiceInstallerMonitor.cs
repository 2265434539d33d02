/*
 * Watches a launched setup process and raises InstallationFinished with its exit code when it
 * exits. Start enables process events and attaches the exit handler, which subclasses can override
 * to merge other codes before firing the event. The factory returns the antivirus monitor, with
 * watchers for presetup.exe and setup.exe, for the "antivirus" identifier and the default monitor
 * for every other identifier.
 */
using System;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class DefaultServiceInstallerMonitor : IServiceInstallerMonitor
    {
        public event EventHandler<ServiceInstallationFinishedWithErrorCodeEventArgs> InstallationFinished;

        public virtual void Start(IProcess process, string pathToSetup)
        {
            // As with Process, Exited is raised only when EnableRaisingEvents is true, so it is
            // set before the handler is attached.
            process.EnableRaisingEvents = true;
            process.Exited += OnProcessOnExited;
        }

        protected virtual void OnProcessOnExited(object sender, EventArgs eventArgs)
        {
            IProcess process = sender as IProcess;
            int exitCode = GetExitCode(process);
            FireInstallationFinishedEvent(exitCode);
        }
        
        protected void FireInstallationFinishedEvent(int exitErrorCode = 0)
        {
            InstallationFinished.SafeInvoke(this, new ServiceInstallationFinishedWithErrorCodeEventArgs(exitErrorCode));
        }

        protected int GetExitCode(IProcess setupInstance)
        {
            // -1 is returned when there is no process or when reading ExitCode fails inside
            // Catch.All.
            int exitCode = -1;
            if (setupInstance != null)
            {
                Catch.All(() => { exitCode = setupInstance.ExitCode; });
            }

            return exitCode;
        }
    }

    public static class ServiceInstallerMonitorFactory
    {
        public static IServiceInstallerMonitor Create(string serviceIdentifier)
        {
            if (serviceIdentifier == "antivirus")
            {
                return new AntivirusInstallerMonitor(
                    new AntivirusInstallerChildProcessWatcher("presetup.exe", new ProcessWatcher()),
                    new AntivirusInstallerChildProcessWatcher("setup.exe", new ProcessWatcher()));
            }
            else
            {
                return new DefaultServiceInstallerMonitor();
            }
        }
    }
}
