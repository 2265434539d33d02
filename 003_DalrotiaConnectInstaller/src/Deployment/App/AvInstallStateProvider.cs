/*
 * Reports install state by checking one fixed application directory. The bundle id is ignored, so
 * every id resolves to the same path or to null.
 */
using System.IO;
using Dalrotia.Connect.Installer.REST;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public class AvInstallStateProvider : IInstallStateProvider
    {
        public string GetPath(string bundleId)
        {
            var possiblePath = "/Applications/Dalrotia.app";
            if (Directory.Exists(possiblePath))
            {
                return possiblePath;
            }
            return null;
        }

        public bool IsInstalled(string bundleId)
        {
            return GetPath(bundleId) != null;
        }
    }
}
