/*
 * Watches a started setup process and its path, raising InstallationFinished with an error code
 * when installation finishes.
 */
using Dalrotia.OE.WinCore.Interface;
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceInstallerMonitor
    {
        event EventHandler<ServiceInstallationFinishedWithErrorCodeEventArgs> InstallationFinished;

        void Start(IProcess process, string pathToSetup);
    }
}
