/*
 * Installs one package item and reports completion through the InstallationFinished event.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IApplicationInstaller
    {
        event EventHandler<InstallationFinishedEventArgs> InstallationFinished;

        void Install(IPackageItem package);
    }
}
