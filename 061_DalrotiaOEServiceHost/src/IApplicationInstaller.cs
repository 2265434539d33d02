/*
 * Installs an InstallPackage and reports progress and completion through events, since Install
 * returns nothing.
 */
using System;
using Dalrotia.OE.ServiceHost.Deploy;

namespace Dalrotia.OE.ServiceHost
{
    public interface IApplicationInstaller
    {
        event EventHandler<InstallationFinishedEventArgs> InstallationFinished;
        event EventHandler<InstallationProgressEventArgs> InstallationProgressChanged;

        void Install(InstallPackage package);
    }
}
