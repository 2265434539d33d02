/*
 * Installs a Chrome extension by writing the machine-wide external-extension registry entry that
 * Chrome reads, and reports the outcome through ServiceDeploymentStateChanged. Deploy first asks
 * the Chrome product info whether any of the given extension ids is already activated and, if so,
 * reports success without touching the registry. Otherwise it writes the update URL into both
 * registry views. Any exception there goes to HandleDeployError, which marks the service model as
 * failed, sends a tracking event and logs the error. Every path ends by raising the event.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.Collections.Generic;

    using Dalrotia.OE.BrowserExtensionConnector;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    public class AbsChromeSideLoadingInstaller : IAbsExtensionInstaller
    {
        /// <summary>
        /// The last path segment is the extension id; only this key is ever written, whatever ids
        /// the constructor receives.
        /// </summary>
        private const string AbsRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Google\Chrome\Extensions\flliilndjeohchalpbbcdekjklbdgfkk";

        private const string AbsRegistryUpdateUrlValueName = "update_url";

        private const string AbsRegistryUpdateUrlValue = "https://clients2.google.com/service/update2/crx";

        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private readonly IRegistryAccess registryAccess;

        private readonly IChromeProductInfo chromeProductInfo;

        /// <summary>
        /// Used only for the already-activated check; the caller's list is stored as given.
        /// </summary>
        private readonly List<string> extensionIds;

        public AbsChromeSideLoadingInstaller(IRegistryAccess registryAccess, IChromeProductInfo chromeProductInfo, List<string> extensionIds)
        {
            this.registryAccess = registryAccess;
            this.chromeProductInfo = chromeProductInfo;
            this.extensionIds = extensionIds;
        }

        public event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        /// <summary>
        /// Set only in InvokeServiceDeploymentStateChanged, so true means an outcome was reported,
        /// including a failure.
        /// </summary>
        public bool IsInstallationFinished
        {
            get;
            private set;
        }

        public void Deploy(ServiceInstallTask serviceInstallTask)
        {
            var serviceModel = serviceInstallTask.ServiceModel;

            // An already activated extension counts as a successful deployment: the registry is
            // left alone and ShowNotification keeps its value.
            if (chromeProductInfo.ExtensionIsInstalled(extensionIds) == ExtensionInstallState.Activated)
            {
                InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus, serviceModel.ServiceIdentifier, true);
                return;
            }

            try
            {
                // If the 32-bit write throws, the 64-bit write is skipped, ShowNotification stays
                // unchanged and the error path runs.
                WriteExtensionRegistryEntry();

                serviceModel.ShowNotification = false;
                InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus, serviceModel.ServiceIdentifier, true);
            }
            catch (Exception e)
            {
                HandleDeployError(serviceModel, e);
            }
        }

        private void HandleDeployError(ServiceModel serviceModel, Exception e)
        {
            // Set before the event is raised so the event arguments carry Error instead of the
            // earlier status.
            serviceModel.CurrentStatus = ServiceModel.Status.Error;

            SendStatusToMixpanel(
                "Launcher App Install End", 
                BrowserInfo.Instance.GetNameOf(Browser.Chrome), 
                serviceModel.ServiceIdentifier, 
                MixPanelEndActionEventType.Fail, 
                e.Message);

            logger.Value.Debug("Failed to start installation of Dalrotia Browser Security due to: " + e.Message);
            
            InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus, serviceModel.ServiceIdentifier, false);
        }

        private void WriteExtensionRegistryEntry()
        {
            // Written to both views because on 64-bit Windows the 32-bit and 64-bit registry views
            // are kept apart.
            registryAccess.SetValue(AbsRegistryKey, AbsRegistryUpdateUrlValueName, AbsRegistryUpdateUrlValue, RegistryView.Registry32);
            registryAccess.SetValue(AbsRegistryKey, AbsRegistryUpdateUrlValueName, AbsRegistryUpdateUrlValue, RegistryView.Registry64);
        }

        private void InvokeServiceDeploymentStateChanged(ServiceModel.Status currentStatus, string serviceIdentifier, bool installFinishedSuccessfull)
        {
            IsInstallationFinished = true;
            ServiceDeploymentStateChanged.SafeInvoke(this, new ServiceDeploymentStateChangeEventArgs(currentStatus, serviceIdentifier, installFinishedSuccessfull));
        }

        private void SendStatusToMixpanel(string eventName, string browserName, string serviceIdentifier, WinCore.Interface.MixPanelEndActionEventType endActionEvent, string errorMessage)
        {
            var mixpanelDictionary = new Dictionary<string, string>
            {
                { "App", serviceIdentifier },
                { "Browser", browserName },
                { "Type", endActionEvent.ToString() }
            };

            // The failure path always passes the exception message here; a null message just
            // leaves out the Error Code entry.
            if (errorMessage != null)
            {
                mixpanelDictionary.Add("Error Code", errorMessage);
            }

            EventTracker.Instance.TrackEventAsync(eventName, mixpanelDictionary);
        }
    }
}
