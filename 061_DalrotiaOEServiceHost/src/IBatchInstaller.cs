using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Install multiple products and listens to status updates for all of them.
    /// </summary>
    public interface IBatchInstaller
    {
        /// <summary>
        /// Occurs when installation progress changed for the currently installed package.
        /// </summary>
        event EventHandler<InstallationProgressEventArgs> InstallationProgressChanged;

        /// <summary>
        /// Occurs when installation of one of the packages completes.
        /// </summary>
        event EventHandler<InstallationFinishedEventArgs> InstallationFinished;

        /// <summary>
        /// Start installing all specified packages in the correct order and with correct prerequisites.
        /// </summary>
        /// <param name="packageItems">List of packages to be installed</param>
        void Install(List<IPackageItem> packageItems);
    }
}
