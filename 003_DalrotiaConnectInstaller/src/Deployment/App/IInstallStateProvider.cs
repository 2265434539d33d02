/*
 * Answers, for a bundle id, whether the app is installed and where.
 */
namespace Dalrotia.Connect.Installer.Deployment.App
{
    public interface IInstallStateProvider
    {
        bool IsInstalled(string bundleId);

        string GetPath(string bundleId);
    }
}
