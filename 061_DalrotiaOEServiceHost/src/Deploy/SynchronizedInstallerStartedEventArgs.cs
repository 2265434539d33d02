/*
 * Names the install package whose installation has begun; listeners match it by object reference.
 */
using System;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public class SynchronizedInstallerStartedEventArgs : EventArgs
    {
        public SynchronizedInstallerStartedEventArgs(InstallPackage installPackage)
        {
            InstallPackage = installPackage;
        }

        public InstallPackage InstallPackage { get; private set; }
    }
}
