/*
 * Watches a setup process started from a given setup path and reports its end, with an error code,
 * by event.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceInstallerMonitor
    {
        event EventHandler<ServiceInstallationFinishedWithErrorCodeEventArgs> InstallationFinished;

        void Start(IProcess process, string pathToSetup);
    }
}
