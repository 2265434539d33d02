/*
 * Provides the no-op installer behaviour: preparation always succeeds, the deployment result
 * passes through unchanged, and command line parameters come straight from the package.
 */
using System;
using Dalrotia.OE.ServiceHost.Deploy;

namespace Dalrotia.OE.ServiceHost
{
    public class DefaultCustomInstaller : ICustomInstaller
    {
        #region ICustomInstaller implementation

        public void AfterInstall(bool installSucceeded)
        {
        }

        public bool PrepareInstallation(InstallPackage packageItem)
        {
            return true;
        }

        public string PrepareCommandLineParameters(InstallPackage packageItem)
        {
            // A null package and null parameters both become an empty string, so callers never
            // receive null.
            return packageItem != null
                ? packageItem.CommandLineParameters ?? string.Empty
                : string.Empty;
        }

        public DeploymentResult EvaluateAfterInstallDeploymentResult(DeploymentResult result)
        {
            return result;
        }

        public event EventHandler<InstallationProgressEventArgs> InstallationProgressChanged
        {
            // Handlers are discarded, so this installer never reports progress.
            add { }
            remove { }
        }

        #endregion
    }
}
