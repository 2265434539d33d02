/*
 * Default ICustomInstaller: it never skips an item, always reports preparation as successful, does
 * nothing after installation, passes the item's own command line through, and maps the deployment
 * result to a service status.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.ServiceModel;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// The default implementation of the <see cref="ICustomInstaller"/> interface
    /// </summary>
    public class DefaultCustomInstaller : ICustomInstaller
    {
        public bool ShouldInstallationBeSkipped(IPackageItem packageItem)
        {
            return false;
        }

        public void AfterInstall(bool installSucceeded)
        {
        }

        public bool PrepareInstallation(IPackageItem packageItem)
        {
            return true;
        }

        public string PrepareCommandLineParameters(IPackageItem packageItem)
        {
            // A null item or a null CommandLineParameters value gives an empty string, never null.
            return packageItem != null ? packageItem.CommandLineParameters ?? string.Empty : string.Empty;
        }

        public Status GetAfterInstallServiceStatus(DeploymentResult result, int exitCode)
        {
            // Checked first because these results are not Success and would otherwise be reported
            // as InstallationFailed.
            if (result == DeploymentResult.NeedsRestart || result == DeploymentResult.RestartAndRetry)
                return Status.RestartRequired;

            if (result != DeploymentResult.Success)
                return Status.InstallationFailed;

            return Status.Installed;
        }
    }
}
