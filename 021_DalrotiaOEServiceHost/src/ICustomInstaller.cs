/*
 * Lets per-package logic decide whether to skip installation, prepare it and its command-line
 * parameters, react afterwards, and map result and exit code to service status.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface ICustomInstaller
    {
        bool ShouldInstallationBeSkipped(IPackageItem packageItem);

        void AfterInstall(bool installSucceeded);
        bool PrepareInstallation(IPackageItem packageItem);

        string PrepareCommandLineParameters(IPackageItem packageItem);

        ServiceModel.Status GetAfterInstallServiceStatus(DeploymentResult result, int exitCode);
    }
}
