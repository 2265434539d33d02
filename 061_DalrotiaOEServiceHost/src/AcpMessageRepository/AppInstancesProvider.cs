/*
 * Keeps two caches keyed by app prototype, one of display names and one of license types, built
 * from the backend app instances of this device, and raises AppInstanceChanged for each prototype
 * whose cached data changed. A refresh starts when the app-instance resource reports a create,
 * delete or relationship change, or when a lookup is made before the first refresh has finished.
 * Each refresh gets the device id, fetches that device's app instances, then handles the payload
 * on the thread pool. It rebuilds the license map and then the name map, and raises events only
 * after both are updated.
 */
using Dalrotia.Acp.Resources.Common;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IAppInstancesProvider))]
    public class AppInstancesProvider : IAppInstancesProvider
    {
        /// <summary>
        /// Lazy so the logger is only created on the first warning.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Prototype to localized display name; only non-empty names are stored.
        /// </summary>
        private readonly IDictionary<string, string> displayNames = new Dictionary<string, string>();
        /// <summary>
        /// Prototype to the license type as a string, from the app itself or from its license
        /// relationships.
        /// </summary>
        private readonly IDictionary<string, string> licenseTypes = new Dictionary<string, string>();

        IBackendDeviceIdProvider backendDeviceIdProvider;
        IRemoteResource<AppInstance> backendAppInstances;
        IRemoteResource<License> licenseRemoteResource;
        IRemoteResource<DeviceLicense> deviceLicenseRemoteResource;
        IRemoteResource<App> appRemoteResource;

        /// <summary>
        /// Gate for SendAppInstanceRequest: 0 means idle, 1 means a refresh is pending; it is set
        /// through Interlocked and cleared inside the queued work item.
        /// </summary>
        private int requestInProgress;
        /// <summary>
        /// Set once a payload has been processed; until then lookups start a refresh instead of
        /// reading the caches.
        /// </summary>
        private bool initialized;

        #region get list of all AppInstances
        [ImportingConstructor]
        public AppInstancesProvider(
            IBackendDeviceIdProvider backendDeviceIdProvider,
            ISynchronizedAcpRequester synchronizedAcpRequester,
            IRemoteResource<AppInstance> backendAppInstances,
            IRemoteResource<License> licenseRemoteResource,
            IRemoteResource<DeviceLicense> deviceLicenseRemoteResource,
            IRemoteResource<App> appRemoteResource)
        {
            this.backendDeviceIdProvider = backendDeviceIdProvider;
            this.backendAppInstances = backendAppInstances;
            this.licenseRemoteResource = licenseRemoteResource;
            this.deviceLicenseRemoteResource = deviceLicenseRemoteResource;
            this.appRemoteResource = appRemoteResource;

            // App lookups ask for the product culture's language so that the cached display names
            // come back localized.
            appRemoteResource.AdditionalGetRequestParameters = $"lang={OeProductInfo.Instance.Culture.GetShortLanguageWithDash()}";

            SubscribeForAppInstances();
        }

        public event EventHandler<AppInstancesChangedEventArgs> AppInstanceChanged;

        private void SubscribeForAppInstances()
        {
            // All three events cause a full refetch rather than an incremental update, so the
            // caches always mirror the latest complete list.
            backendAppInstances.ResourceCreated += (sender, args) => SendAppInstanceRequest();
            backendAppInstances.ResourceDeleted += (sender, args) => SendAppInstanceRequest();
            backendAppInstances.ResourceRelationshipsChanged += (sender, args) => SendAppInstanceRequest();
        }

        private void SendAppInstanceRequest()
        {
            // Only the caller that moves the flag from 0 to 1 sends a request; calls made while it
            // is 1 return at once, so bursts of events collapse into one fetch.
            if (Interlocked.CompareExchange(ref requestInProgress, 1, 0) != 0) { return; }

            backendDeviceIdProvider.GetDeviceIdAsync(backendDeviceId =>
            {
                // The filter is set on the shared resource just before GetAllAsync, so only this
                // device's instances are listed.
                backendAppInstances.AdditionalGetRequestParameters = $"filter[device]={backendDeviceId}";
                backendAppInstances.GetAllAsync(response =>
                {
                    var onQueueComplete = Catch.All(new Action<object>(o =>
                    {
                        if (response.Payload == null) return;

                        // License changes are computed first and name changes are appended; a
                        // prototype changed in both maps appears twice and raises two events.
                        var modifiedApps = UpdateAndGetModifiedLicenseType(response.Payload).ToList();
                        modifiedApps.AddRange(UpdateAndGetModifiedDisplayNames(response.Payload));
                        // Both flags are written before the events are raised, so a handler
                        // calling GetFullName reads the fresh cache instead of starting another
                        // request.
                        initialized = true;
                        requestInProgress = 0;

                        foreach (var app in modifiedApps)
                        {
                            AppInstanceChanged.SafeInvoke(this, new AppInstancesChangedEventArgs(app));
                        }
                    }));

                    // The payload is handled on the thread pool, not on the thread that delivered
                    // the response.
                    ThreadPool.QueueUserWorkItem(onQueueComplete);
                });
            }, exception =>
            {
                logger.Value.Warn($"Not possible to get appinstances to update the display names. Unable to get the device id: {exception}");
            });
        }

        /// <summary>
        /// If building the new map throws, licenseTypes is left as it was and an empty list is
        /// returned, because the three merge steps never run.
        /// </summary>
        private IEnumerable<string> UpdateAndGetModifiedLicenseType(CollectionResourceDocument<AppInstance> appInstances)
        {
            var modifiedApps = new List<string>();
            try
            {
                var newLicenseTypes = GetLicenseTypesFromAppInstances(appInstances);
                // Removal runs first on an empty modifiedApps, so it needs no duplicate check; the
                // later steps do.
                GetRemovedApps(newLicenseTypes, modifiedApps);
                GetUpdatedApps(newLicenseTypes, modifiedApps);
                GetAddedApps(newLicenseTypes, modifiedApps);
            }
            catch (System.Exception e)
            {
                logger.Value.Warn($"Not possible to read licensetypes from appinstances. Possible multiple licenses per app. {e.Message}");
            }

            return modifiedApps;
        }

        private void GetAddedApps(Dictionary<string, string> licenses, List<string> modifiedApps)
        {
            foreach (var newLicense in licenses)
            {
                if (licenseTypes.ContainsKey(newLicense.Key) == false)
                {
                    licenseTypes.Add(newLicense.Key, newLicense.Value);
                    if (modifiedApps.Contains(newLicense.Key) == false)
                    {
                        modifiedApps.Add(newLicense.Key);
                    }
                }
            }
        }

        private void GetUpdatedApps(Dictionary<string, string> licenses, List<string> modifiedApps)
        {
            foreach (var newLicense in licenses)
            {
                if (licenseTypes.ContainsKey(newLicense.Key) == true && newLicense.Value != licenseTypes[newLicense.Key])
                {
                    licenseTypes[newLicense.Key] = newLicense.Value;
                    if (modifiedApps.Contains(newLicense.Key) == false)
                    {
                        modifiedApps.Add(newLicense.Key);
                    }
                }
            }
        }

        private void GetRemovedApps(Dictionary<string, string> licenses, List<string> modifiedApps)
        {
            // Keys are gathered first and removed afterwards, because a Dictionary cannot be
            // changed while it is being enumerated.
            var removedApps = new List<string>();
            foreach (var license in licenseTypes)
            {
                if (licenses.ContainsKey(license.Key) == false)
                {
                    modifiedApps.Add(license.Key);
                    removedApps.Add(license.Key);
                }
            }

            removedApps.ForEach(app => licenseTypes.Remove(app));
        }

        private Dictionary<string, string> GetLicenseTypesFromAppInstances(CollectionResourceDocument<AppInstance> appInstances)
        {
            var licenses = new Dictionary<string, string>();
            foreach (var appInstance in appInstances.Data)
            {
                LicenseType appLicenseType;
                var prototype = GetAppPrototype(appInstance, out appLicenseType);
                if (prototype == null) continue;

                // When the app reports the default license type, that value is stored as is and
                // its license relationships are not read.
                if (appLicenseType == default(LicenseType))
                {
                    // Add throws on a repeated prototype, for example two instances of one app or
                    // one app with two licenses; the caller logs this as a warning.
                    licenses.Add(prototype, appLicenseType.ToString());
                    continue;
                }

                foreach (var license in appInstance.GetRelationships("license").Data)
                {
                    LicenseBase licenseAttributes;
                    // Device licenses and ordinary licenses are held in separate resources, so the
                    // relationship type picks which one to query.
                    if (license.Type == "device-licenses")
                    {
                        licenseAttributes = deviceLicenseRemoteResource.Get(license.Id)?.Attributes;
                    }
                    else
                    {
                        licenseAttributes = licenseRemoteResource.Get(license.Id)?.Attributes;
                    }

                    // A license that cannot be resolved is skipped, so that app gets no entry and
                    // is treated as removed by GetRemovedApps.
                    if (licenseAttributes != null)
                    {
                        licenses.Add(prototype, licenseAttributes.Type.ToString());
                    }
                }
            }

            return licenses;
        }
        
        private string GetAppPrototype(Resource<AppInstance> appInstance, out LicenseType appLicenseType)
        {
            appLicenseType = default(LicenseType);
            // Only the first app relationship is used; an empty list makes First throw, and the
            // try block in UpdateAndGetModifiedLicenseType catches it.
            var appId = appInstance.GetRelationships("app")?.Data?.First()?.Id;
            if (appId == null)
            {
                return null;
            }

            var resource = appRemoteResource.Get(appId);
            if (resource == null)
            {
                return null;
            }

            appLicenseType = resource.Attributes.LicenseType;

            return resource.Attributes.Prototype;
        }

        private IEnumerable<string> UpdateAndGetModifiedDisplayNames(CollectionResourceDocument<AppInstance> appInstances)
        {
            // The list is built once, so each app is fetched only once and both passes below see
            // the same set.
            var apps = GetDataFromRelationship(appInstances).ToList();

            var obsoleteApps = RemoveObsoleteDisplayNames(apps);
            var updatedApps = UpdateOrAddDisplayNames(apps);

            return obsoleteApps.Concat(updatedApps);
        }

        private IEnumerable<Resource<App>> GetDataFromRelationship(CollectionResourceDocument<AppInstance> appInstances)
        {
            foreach (var appInstance in appInstances.Data)
            {
                // Instances without an app relationship, or whose app cannot be fetched, are left
                // out of the name update.
                var id = appInstance.GetRelationships("app")?.Data?.FirstOrDefault()?.Id;
                if (id == null)
                {
                    continue;
                }

                var app = appRemoteResource.Get(id);
                if (app != null)
                {
                    yield return app;
                }
            }
        }

        private IEnumerable<string> UpdateOrAddDisplayNames(IEnumerable<Resource<App>> apps)
        {
            var modifiedApps = new List<string>();
            foreach (var app in apps)
            {
                // A null prototype cannot be a dictionary key, so such apps are logged and
                // skipped.
                if (app.Attributes.Prototype == null)
                {
                    logger.Value.Warn($"Not able to update/add display name for {app.Attributes?.Name}: Prototype is null");
                    continue;
                }

                if (DisplayNameWasNotChanged(app))
                {
                    continue;
                }

                // An empty or missing name is not stored and leaves any earlier name in place; for
                // example, if "x" maps to "Old" and the app now reports "New", the entry becomes
                // "New" and "x" is reported.
                if (!string.IsNullOrEmpty(app.Attributes.Resource?.Name))
                {
                    displayNames[app.Attributes.Prototype] = app.Attributes.Resource?.Name;
                    modifiedApps.Add(app.Attributes.Prototype);
                }
            }

            return modifiedApps;
        }

        private IEnumerable<string> RemoveObsoleteDisplayNames(IEnumerable<Resource<App>> apps)
        {
            // ToList takes a snapshot of the keys before the loop removes them; Except also drops
            // duplicate prototypes.
            var obsoleteApps = displayNames.Keys.Except(apps.Select(a => a.Attributes.Prototype)).ToList();
            foreach (var app in obsoleteApps)
            {
                displayNames.Remove(app);
            }

            return obsoleteApps;
        }

        private bool DisplayNameWasNotChanged(Resource<App> app)
        {
            string name;
            // Returns false for a prototype not yet cached, so new apps always pass to the add
            // step.
            if (displayNames.TryGetValue(app.Attributes.Prototype, out name))
            {
                return name == app.Attributes.Resource?.Name;
            }

            return false;
        }
        #endregion

        public string GetFullName(string appPrototype)
        {
            // The first lookups start a refresh and return null; callers get the value after
            // AppInstanceChanged fires for that prototype.
            if (!initialized)
            {
                SendAppInstanceRequest();
                return null;
            }
            
            return displayNames.GetValueOrDefault(appPrototype);
        }
        public string GetLicenseType(string appPrototype)
        {
            // Same lazy start as GetFullName, reading the license type cache instead.
            if (!initialized)
            {
                SendAppInstanceRequest();
                return null;
            }

            return licenseTypes.GetValueOrDefault(appPrototype);
        }
    }
}
