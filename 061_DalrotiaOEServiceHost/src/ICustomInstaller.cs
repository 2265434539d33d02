/*
 * Hooks around installing an InstallPackage: a bool preparation step and command-line parameter
 * building. After installing, AfterInstall is told whether it succeeded, and a separate step may
 * replace the DeploymentResult.
 */
using System;
using Dalrotia.OE.ServiceHost.Deploy;

namespace Dalrotia.OE.ServiceHost
{
    public interface ICustomInstaller
    {
        event EventHandler<InstallationProgressEventArgs> InstallationProgressChanged;

        void AfterInstall(bool installSucceeded);
        bool PrepareInstallation(InstallPackage packageItem);
        string PrepareCommandLineParameters(InstallPackage packageItem);
        DeploymentResult EvaluateAfterInstallDeploymentResult(DeploymentResult result);
    }
}
