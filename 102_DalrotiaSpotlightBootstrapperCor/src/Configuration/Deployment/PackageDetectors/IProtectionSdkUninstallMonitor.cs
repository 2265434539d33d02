/*
 * Waits for an uninstall to complete and returns a bool. Omitting the timeout passes
 * TimeSpan.Zero.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors
{
    public interface IProtectionSdkUninstallMonitor
    {
        bool WaitForUninstallCompletion( TimeSpan timeout = default( TimeSpan ) );
        bool IsProtectionSdkInstalled();
    }
}
