/*
 * Install hooks for one package. After a successful install it makes spotlight the default view
 * unless antivirus already is, and it may add a start-UI switch to the package's command line; the
 * other hooks pass their inputs through unchanged.
 */
using System;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class SpotlightInstaller : ICustomInstaller
    {
        /// <summary>
        /// Progress subscriptions are accepted and discarded, and this installer never reports
        /// progress.
        /// </summary>
        public event EventHandler<InstallationProgressEventArgs> InstallationProgressChanged { add { } remove { } }

        public void AfterInstall(bool installSucceeded)
        {
            if (!installSucceeded)
            {
                return;
            }
            var defaultView = OeSharedSettingsAccessor.Instance.Get("DefaultView");
            if (defaultView == "antivirus")
            {
                return;
            }

            OeSharedSettingsAccessor.Instance.Set("DefaultView", "spotlight");
        }

        public bool PrepareInstallation(InstallPackage packageItem)
        {
            return true;
        }

        public string PrepareCommandLineParameters(InstallPackage packageItem)
        {
            if (packageItem == null)
            {
                return string.Empty;
            }  
            var result = packageItem.CommandLineParameters ?? string.Empty;
            if (!string.IsNullOrEmpty(OeSharedSettings.SpotlightAvB2BRolloutDate))
            {
                // Added whenever the rollout setting is non-empty: "/S" becomes "/S
                // /FORCESTARTUI=true", and empty parameters give " /FORCESTARTUI=true" with a
                // leading space.
                result = string.Join(" ", result, "/FORCESTARTUI=true");
            }

            return result;
        }

        public DeploymentResult EvaluateAfterInstallDeploymentResult(DeploymentResult result)
        {
            return result;
        }
    }
}
