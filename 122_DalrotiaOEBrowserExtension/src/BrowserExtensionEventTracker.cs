/*
 * Keeps, for each extension type, the last activate or deactivate event name seen, and sends a
 * tracking event only when a type's state differs from its cached value. The first report of a
 * type is cached silently. When the matching service first reaches a deployment status, a handler
 * seeds every configured type not yet seen as deactivated and then unsubscribes. As a result, a
 * type that is later reported enabled produces an activate event instead of being cached without
 * one. Both paths lock on the cache dictionary, so their updates do not interleave.
 */
namespace Dalrotia.OE.BrowserExtension
{
    using System;
    using System.Collections.Generic;
    using Dalrotia.Mixpanel;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// BrowserExtensionServices Mixpanel event tracking.
    /// </summary>
    public class BrowserExtensionEventTracker : IBrowserExtensionEventTracker
    {
        private readonly string serviceIdentifier;
        private readonly IEventTracker eventTracker;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly IEnumerable<string> extensionTypes;
        /// <summary>
        /// Maps each extension type to the last event name recorded for it. Both the tracking
        /// method and the deployment handler read and write it under a lock on this same object.
        /// </summary>
        private readonly Dictionary<string, string> browserExtensionsMixpanelStatusCache = new Dictionary<string, string>();
        private readonly List<ServiceModel.Status> deploymentStates = new List<ServiceModel.Status>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowserExtensionEventTracker" /> class.
        /// </summary>
        /// <param name="serviceIdentifier">The service identifier.</param>
        /// <param name="eventTracker">The event tracker.</param>
        /// <param name="serviceModelListStorage">The service model list storage.</param>
        /// <param name="extensionTypes">Extension types we are tracking (eg. InternetExplorerServiceExtension, ChromeServiceExtension, FirefoxServiceExtension</param>
        public BrowserExtensionEventTracker(string serviceIdentifier, IEventTracker eventTracker, IServiceModelListStorage serviceModelListStorage, IEnumerable<string> extensionTypes)
        {
            // Only these three statuses trigger the one-time seeding. Any other status returns
            // early and leaves the handler subscribed.
            this.deploymentStates.Add(ServiceModel.Status.Updating);
            this.deploymentStates.Add(ServiceModel.Status.Downloading);
            this.deploymentStates.Add(ServiceModel.Status.ReadyForUpdate);

            this.serviceIdentifier = serviceIdentifier;
            this.eventTracker = eventTracker;
            this.serviceModelListStorage = serviceModelListStorage;
            this.extensionTypes = extensionTypes;
            this.serviceModelListStorage.ServiceModelHtmlPropertyChanged += this.OnServiceModelHtmlPropertyChanged;
        }

        private bool IsDeploymentState(ServiceModel.Status state)
        {
            return this.deploymentStates.Contains(state);
        }

        /// <summary>
        /// Tracks the extension changed event.
        /// </summary>
        /// <param name="browserExtensionsInfo">The browser extensions information.</param>
        public void TrackExtensionChangedEvent(List<ExtensionInfo> browserExtensionsInfo)
        {
            lock (this.browserExtensionsMixpanelStatusCache)
            {
                foreach (var browserExtensionInfo in browserExtensionsInfo)
                {
                    var currentStatus = browserExtensionInfo.ExtensionEnabled ? "Launcher App Activate" : "Launcher App Deactivate";
                    string cachedStatus;
                    // Example: the first call with type X enabled caches "Launcher App Activate"
                    // and sends nothing. A later call with X disabled finds a different value,
                    // overwrites it and sends "Launcher App Deactivate" with App and Browser
                    // properties. Repeating the same state sends nothing.
                    if (!this.browserExtensionsMixpanelStatusCache.TryGetValue(browserExtensionInfo.Type, out cachedStatus))
                    {
                        this.browserExtensionsMixpanelStatusCache.Add(browserExtensionInfo.Type, currentStatus);
                    }
                    else if (!cachedStatus.Equals(currentStatus))
                    {
                        this.browserExtensionsMixpanelStatusCache[browserExtensionInfo.Type] = currentStatus;
                        this.eventTracker.TrackEventAsync(currentStatus, new Dictionary<string, object> { { "App", this.serviceIdentifier }, { "Browser", browserExtensionInfo.BrowserName } });
                    }
                }
            }
        }

        private void OnServiceModelHtmlPropertyChanged(object sender, ServiceModelHtmlPropertyChangedEventArgs args)
        {
            // Events for other services, or for statuses outside the deployment list, are ignored,
            // and the subscription stays in place.
            if (args.ServiceModel.ServiceIdentifier != this.serviceIdentifier || !this.IsDeploymentState(args.ServiceModel.CurrentStatus))
            {
                return;
            }

            lock (this.browserExtensionsMixpanelStatusCache)
            {
                foreach (var extensionType in this.extensionTypes)
                {
                    // Types already in the cache keep their recorded value. Only unseen types are
                    // set to deactivate.
                    if (!this.browserExtensionsMixpanelStatusCache.ContainsKey(extensionType))
                    {
                        this.browserExtensionsMixpanelStatusCache.Add(extensionType, "Launcher App Deactivate");
                    }
                }
            }

            // Unsubscribing after the first matching event means the seeding runs at most once per
            // instance.
            this.serviceModelListStorage.ServiceModelHtmlPropertyChanged -= this.OnServiceModelHtmlPropertyChanged;
        }
    }
}
