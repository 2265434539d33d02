/*
 * Registers the Chrome extension for installation by writing an update-URL value under a
 * machine-wide registry key, in both the 32-bit and 64-bit registry views. Deploy first asks
 * chromeProductInfo for the install state of the configured extension ids. If it is already
 * installed, Deploy reports success without touching the registry. Otherwise it writes the
 * entries, switches off the model's notification and reports success; any exception marks the
 * model as failed and reports the message instead. Every outcome goes through
 * InvokeServiceDeploymentStateChanged, which sets IsInstallationFinished before raising the event
 * so an aggregating caller can see this installer as done.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.BrowserExtensionConnector;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class AbsChromeSideLoadingInstaller : IAbsExtensionInstaller
    {
        /// <summary>
        /// HKLM key that receives the update-URL value; writing there needs rights on the machine
        /// hive, and any failure ends in Deploy's catch.
        /// </summary>
        private const string AbsRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Google\Chrome\Extensions\flliilndjeohchalpbbcdekjklbdgfkk";
        private const string AbsRegistryUpdateUrlValueName = "update_url";
        private const string AbsRegistryUpdateUrlValue = "https://clients2.google.com/service/update2/crx";

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IRegistryAccess registryAccess;
        private readonly IChromeProductInfo chromeProductInfo;
        /// <summary>
        /// Stored as given and passed unchanged to ExtensionIsInstalled.
        /// </summary>
        private readonly List<string> extensionIds;

        public AbsChromeSideLoadingInstaller(IRegistryAccess registryAccess, IChromeProductInfo chromeProductInfo, List<string> extensionIds)
        {
            this.registryAccess = registryAccess;
            this.chromeProductInfo = chromeProductInfo;
            this.extensionIds = extensionIds;
        }

        public event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        public bool IsInstallationFinished { get; private set; }

        public void Deploy(ServiceInstallTask serviceInstallTask)
        {
            var serviceModel = serviceInstallTask.ServiceModel;

            // Only the Installed state short-circuits; every other state falls through to writing
            // the registry.
            var extensioninstallState = chromeProductInfo.ExtensionIsInstalled(this.extensionIds);
            if (extensioninstallState == ExtensionInstallState.Installed)
            {
                InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus, serviceModel.ServiceIdentifier, true, null);
                return;
            }

            try
            {
                WriteExtensionRegistryEntry();

                // Reached only after both registry writes succeeded; on failure the flag keeps its
                // previous value.
                serviceModel.ShowNotification = false;

                InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus, serviceModel.ServiceIdentifier, true, null);
            }
            catch (Exception exception)
            {
                HandleDeployError(serviceModel, exception);
            }
        }

        /// <summary>
        /// Sets TaskFail before raising the event so the event carries the failure status; the
        /// message reads "&lt;browser name&gt;: &lt;exception message&gt;".
        /// </summary>
        private void HandleDeployError(ServiceModel serviceModel, Exception e)
        {
            serviceModel.CurrentStatus = ServiceModel.Status.TaskFail;

            this.logger.Value.Warn("Installation of ABS for Chrome failed.{0}{1}", Environment.NewLine, e);

            var errorMessage = string.Format("{0}: {1}", chromeProductInfo.GetBrowserName(), e.Message);
            InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus, serviceModel.ServiceIdentifier, false, errorMessage);
        }

        private void WriteExtensionRegistryEntry()
        {
            // The same value goes into both views; if the 32-bit write throws, the 64-bit write is
            // skipped and the error path runs.
            this.registryAccess.SetValue(AbsRegistryKey, AbsRegistryUpdateUrlValueName, AbsRegistryUpdateUrlValue, RegistryView.Registry32);
            this.registryAccess.SetValue(AbsRegistryKey, AbsRegistryUpdateUrlValueName, AbsRegistryUpdateUrlValue, RegistryView.Registry64);
        }

        private void InvokeServiceDeploymentStateChanged(ServiceModel.Status currentStatus, string serviceIdentifier, bool deploymentFinishedSuccessfully, string errorMessage)
        {
            // Set before raising so a handler that checks every installer's IsInstallationFinished
            // already counts this one as finished.
            this.IsInstallationFinished = true;
            this.ServiceDeploymentStateChanged.SafeInvoke(
                this,
                new ServiceDeploymentStateChangeEventArgs(
                    currentStatus,
                    serviceIdentifier,
                    deploymentFinishedSuccessfully,
                    errorMessage,
                    null,
                    null));
        }
    }
}
