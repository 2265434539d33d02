/*
 * Sets up a Chrome extension for a service by writing an update_url value under the extension's
 * key below HKLM's Chrome Extensions path, in both the 64-bit and 32-bit registry views. The
 * result is reported through ServiceDeploymentStateChanged. Deploy first checks whether any of the
 * given extension ids already has a Chrome extension directory; if one does, it reports
 * already-sideloaded and writes nothing. Otherwise the id is read from the deploy message's
 * "chromeExtension" data entry and written to the registry, and SideLoaded is reported. Any
 * exception becomes a Failed report whose message starts with the browser name.
 */
namespace Dalrotia.OE.ServiceHost.Deploy
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;

    using Dalrotia.OE.BrowserExtension;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    /// <summary>
    /// This installs a chrome extension by registering its update url in the registry
    /// <seealso cref="IBrowserExtensionInstaller"/>
    /// </summary>
    [Export(typeof(IBrowserExtensionInstaller))]
    public class ChromeExtensionInstaller : IBrowserExtensionInstaller
    {
        public event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        /// <summary>
        /// Browser and ExtensionType tell callers which extensions this installer handles.
        /// </summary>
        public Acp.Resources.ConnectServices.Browser Browser => Acp.Resources.ConnectServices.Browser.Chrome;
        /// <summary>
        /// Also selects the data entry that ExtractExtensionId reads the id from.
        /// </summary>
        public string ExtensionType => "chromeExtension";

        /// <summary>
        /// The trailing backslash lets the extension id be appended directly to form the subkey.
        /// </summary>
        private const string ChromeExtensionsRegistryKeyPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Google\\Chrome\\Extensions\\";
        
        private readonly IRegistryAccess registryAccess;
        private readonly Dalrotia.OE.BrowserExtension.IChromeInfo chromeInfo;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Creates a new instance of this class
        /// </summary>
        /// <param name="registryAccess">For registry access manipulation</param>
        /// <param name="chromeInfo">Chrome access to filepath</param>
        [ImportingConstructor]
        public ChromeExtensionInstaller(IRegistryAccess registryAccess, IChromeInfo chromeInfo)
        {
            this.registryAccess = registryAccess;
            this.chromeInfo = chromeInfo;
        }

        /// <summary>
        /// Installs a specific browser extension
        /// </summary>
        /// <param name="deployMessage">The service to which this extension belongs</param>
        /// <param name="extensionIds">A list of extension ids</param>
        public void Deploy(ServiceDeployMessage deployMessage, List<string> extensionIds)
        {
            // The ids checked here come from extensionIds, while the id written below comes from
            // the deploy message's data.
            if (extensionIds.Any(extensionId => Directory.Exists(this.chromeInfo.GetGoogleChromeExtensionPath(extensionId))))
            {
                this.InvokeServiceDeploymentStateChanged(ExtensionDeploymentResult.ExtensionAlreadySideloaded, null);
                return;
            }

            try
            {
                // Everything that can throw runs inside this try, so a missing id or a registry
                // failure is reported as Failed rather than thrown to the caller.
                string extensionRegistryKey = ChromeExtensionInstaller.ChromeExtensionsRegistryKeyPath + this.ExtractExtensionId(deployMessage);

                this.WriteExtensionRegistryEntry(extensionRegistryKey);

                this.InvokeServiceDeploymentStateChanged(ExtensionDeploymentResult.SideLoaded, null);
                this.logger.Value.Debug("Successfully set chrome extension registry key! [" + extensionRegistryKey + "]");
            }
            catch (Exception e)
            {
                this.HandleDeployError(deployMessage, DeploymentResult.SetupFailed, e);
            }
        }

        private string ExtractExtensionId(ServiceDeployMessage deployMessage)
        {
            // First throws when there is no entry of this type; Deploy catches that and reports
            // Failed.
            var extensionId = deployMessage.Data.First(m => m.Type == this.ExtensionType).Value["id"];

            if (string.IsNullOrEmpty(extensionId))
            {
                // An empty or null id would otherwise produce a key for the Extensions folder
                // itself.
                throw new Exception("Can't read chrome extension id from deploy command");
            }

            return extensionId;
        }

        private void HandleDeployError(ServiceDeployMessage deployMessage, DeploymentResult deploymentResult, Exception e)
        {
            this.logger.Value.Warn(
                $"Installation of {deployMessage.ServiceIdentifier} for Chrome failed.{Environment.NewLine}{e}");

            // The message combines the browser name from chromeInfo with the exception text and is
            // sent with the Failed result.
            var errorMessage = $"{this.chromeInfo.GetBrowserName()}: {e.Message}";
            this.InvokeServiceDeploymentStateChanged(ExtensionDeploymentResult.Failed, errorMessage);
        }

        private void WriteExtensionRegistryEntry(string extensionRegistryKey)
        {
            var name = "update_url";
            var value = "https://clients2.google.com/service/update2/crx";

            // Writing both views covers readers of either the 64-bit or the 32-bit registry.
            this.registryAccess.SetValue(extensionRegistryKey, name, value, RegistryView.Registry64);
            this.registryAccess.SetValue(extensionRegistryKey, name, value, RegistryView.Registry32);
        }

        private void InvokeServiceDeploymentStateChanged(ExtensionDeploymentResult deploymentResult, string errorMessage)
        {
            this.ServiceDeploymentStateChanged.SafeInvoke(this, new ServiceDeploymentStateChangeEventArgs(deploymentResult, errorMessage));
        }
    }
}
