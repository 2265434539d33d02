/*
 * Turns app-instance resources from a remote resource into ResolvedAppInstance objects, each
 * pairing the instance attributes with the license and app found by following its relationships.
 * Lookups by prototype filter on app.service and, when a backend device id can be obtained, also
 * on device. The constructor subscribes to the created, changed and relationships-changed events
 * of the app-instance resource and re-raises each with a freshly resolved instance. Remote
 * failures are caught and logged as warnings, and the affected part becomes null instead of
 * throwing. Subclasses choose which app id resolves the app through GetAppIdToResolveApp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.Common;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IAppInstancesResolver))]
    public class AppInstancesResolver : IAppInstancesResolver
    {
        private readonly IRemoteResource<AppInstance> appInstancesRemoteResource;
        private readonly IRemoteResource<License> licenseRemoteResource;
        private readonly IRemoteResource<DeviceLicense> deviceLicenseRemoteResource;
        private readonly IRemoteResource<App> appRemoteResource;
        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;

        [ImportingConstructor]
        public AppInstancesResolver(
            IRemoteResource<AppInstance> appInstancesRemoteResource,
            IRemoteResource<License> licenseRemoteResource,
            IRemoteResource<DeviceLicense> deviceLicenseRemoteResource,
            IRemoteResource<App> appRemoteResource,
            IBackendDeviceIdProvider backendDeviceIdProvider)
        {
            this.appInstancesRemoteResource = appInstancesRemoteResource;
            this.licenseRemoteResource = licenseRemoteResource;
            this.deviceLicenseRemoteResource = deviceLicenseRemoteResource;
            this.appRemoteResource = appRemoteResource;
            this.backendDeviceIdProvider = backendDeviceIdProvider;

            // Each handler calls Get synchronously, so license and app lookups run before the
            // event is raised; Get returns null for a resource without attributes, so subscribers
            // can receive a null Value.
            this.appInstancesRemoteResource.ResourceCreated +=
                (sender, args) => AppInstanceCreated.SafeInvoke(this, new EventArgs<ResolvedAppInstance>(Get(args.Value)));

            this.appInstancesRemoteResource.ResourceChanged +=
                (sender, args) => AppInstanceChanged.SafeInvoke(this, new EventArgs<ResolvedAppInstance>(Get(args.Value)));

            this.appInstancesRemoteResource.ResourceRelationshipsChanged +=
                (sender, args) => AppInstanceRelationshipsChanged.SafeInvoke(this, new EventArgs<ResolvedAppInstance>(Get(args.Value)));
        }

        public event EventHandler<EventArgs<ResolvedAppInstance>> AppInstanceCreated;
        public event EventHandler<EventArgs<ResolvedAppInstance>> AppInstanceChanged;
        public event EventHandler<EventArgs<ResolvedAppInstance>> AppInstanceRelationshipsChanged;

        /// <summary>
        /// The base version returns the id from the instance's own "app" relationship unchanged;
        /// the license is passed in so overrides can take the app id from it instead.
        /// </summary>
        protected virtual string GetAppIdToResolveApp(string appIdFromAppinstance, LicenseBase license)
        {
            return appIdFromAppinstance;
        }

        public IEnumerable<ResolvedAppInstance> GetAll()
        {
            // Null when fetching the collection failed; otherwise Select is deferred, so each
            // enumeration repeats the license and app lookups for every instance.
            return GetAppInstances()?.Select(Get);
        }

        public ResolvedAppInstance Get(Resource<AppInstance> appInstance)
        {
            // Null resources and resources without attributes resolve to null rather than to a
            // partly empty instance.
            if (appInstance?.Attributes == null) { return null; }

            // The license is resolved first because GetAppIdToResolveApp may need it to pick the
            // app id.
            var licenseBase = GetLicenseFromAppInstance(appInstance);

            return new ResolvedAppInstance
            {
                AppInstance = appInstance.Attributes,
                License = licenseBase,
                App = GetAppFromId(GetAppIdToResolveApp(GetAppIdFromResource(appInstance), licenseBase))
            };
        }

        private string GetAppIdFromResource<T>(Resource<T> resource)
        {
            // Only the first entry of the "app" relationship is used; a missing relationship,
            // missing data or empty list gives null.
            return resource.GetRelationships("app")?.Data?.FirstOrDefault()?.Id;
        }

        public ResolvedAppInstance Get(string prototype)
        {
            // A null or empty prototype returns null without a remote query.
            if (string.IsNullOrEmpty(prototype)) { return null; }

            return Get(GetAppInstance(prototype));
        }

        private LicenseBase GetLicenseFromAppInstance(Resource<AppInstance> appInstance)
        {
            // Only the first license relationship is considered; none means no license.
            var relationship = appInstance.GetRelationships("license")?.Data?.FirstOrDefault();

            if (relationship == null) { return null; }

            // The comparison is ordinal and case-sensitive: only exactly "device-licenses" goes to
            // the device license resource, and every other type is looked up as a plain license.
            if (relationship.Type.Equals("device-licenses"))
            {
                return GetBaseLicense(deviceLicenseRemoteResource, relationship.Id);
            }

            return GetBaseLicense(licenseRemoteResource, relationship.Id);
        }

        private LicenseBase GetBaseLicense<T>(IRemoteResource<T> remoteResource, string licenseId) where T : LicenseBase
        {
            try
            {
                var licenseResource = remoteResource.Get(licenseId);

                var licenseBase = licenseResource?.Attributes;

                if (licenseBase == null) { return null; }

                // The resource id and the license's own app relationship id are written onto the
                // attributes object, so later code such as GetAppIdToResolveApp can read both from
                // LicenseBase alone.
                licenseBase.LicenseId = licenseResource.Id;
                licenseBase.AppId = GetAppIdFromResource(licenseResource);
                return licenseBase;
            }
            catch (Exception e)
            {
                // Any exception from the lookup is logged as a warning and the method falls
                // through to return null.
                LoggerFacade.GetCurrentClassLogger().Warn($"Not possible to get license: {e.Message}");
            }

            return null;
        }

        private App GetAppFromId(string appId)
        {
            // An empty app id, for example when a subclass found no license, skips the remote
            // call.
            if (string.IsNullOrEmpty(appId)) { return null; }

            try
            {
                var appResource = appRemoteResource.Get(appId);

                if (appResource?.Attributes == null) { return null; }

                var app = appResource.Attributes;
                // The attributes do not include the id, so it is copied over from the resource.
                app.Id = appResource.Id;

                return app;
            }
            catch (Exception e)
            {
                LoggerFacade.GetCurrentClassLogger().Warn("Not possible to get app from appinstance: " + e.Message);
            }

            return null;
        }

        private Resource<AppInstance> GetAppInstance(string prototype)
        {
            // With prototype "abc" and device id "d1" the query becomes
            // "?filter[app.service]=abc&filter[device]=d1"; without a device id only the service
            // filter is sent.
            var filter = "?filter[app.service]=" + prototype;

            if (TryGetDeviceId(out string deviceId))
            {
                filter += "&filter[device]=" + deviceId;
            }

            // Only the first matching instance is resolved; null when the query failed or matched
            // nothing.
            return GetAppInstances(filter)?.FirstOrDefault();
        }

        private IEnumerable<Resource<AppInstance>> GetAppInstances(string filter)
        {
            try
            {
                var collection = appInstancesRemoteResource.GetAll(filter);

                return collection?.Data;
            }
            catch (Exception e)
            {
                LoggerFacade.GetCurrentClassLogger().Warn("Not possible to get appinstance: " + e.Message);
            }

            return null;
        }

        private IEnumerable<Resource<AppInstance>> GetAppInstances()
        {
            try
            {
                // The device filter is applied only when the provider returns an id; otherwise
                // every app instance is requested.
                var collection = TryGetDeviceId(out string deviceId)
                    ? appInstancesRemoteResource.GetAll("?filter[device]=" + deviceId)
                    : appInstancesRemoteResource.GetAll();

                return collection?.Data;
            }
            catch (Exception e)
            {
                LoggerFacade.GetCurrentClassLogger().Warn("Not possible to get appinstance: " + e.Message);
            }

            return null;
        }

        private bool TryGetDeviceId(out string deviceId)
        {
            try
            {
                // Any exception from the provider is treated as "no device id" and yields false
                // with a null id.
                deviceId = backendDeviceIdProvider.GetDeviceId();
                return true;
            }
            catch (Exception)
            {
                deviceId = null;
                return false;
            }
        }
    }
}
