/*
 * Installs a list of package items and reports the outcome through InstallationFinished.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.ServiceHost
{
    public interface IBatchInstaller
    {
        event EventHandler<InstallationFinishedEventArgs> InstallationFinished;

        void Install(List<IPackageItem> packageItems);
    }
}
