/*
 * Resolves apps from a remote resource by prototype. It prefers the requested license type, falls
 * back to a Managed app, and throws when neither exists.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.RemoteResources;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IAppResolver))]
    public class AppResolver : IAppResolver
    {
        private readonly IRemoteResource<App> appRemoteResource;

        [ImportingConstructor]
        public AppResolver(IRemoteResource<App> appRemoteResource)
        {
            this.appRemoteResource = appRemoteResource;
        }

        public Resource<App> GetApp(string prototype, LicenseType licenseType)
        {
            // The prototype is appended to the filter query unchanged.
            var apps = appRemoteResource.GetAll("?filter[prototype]=" + prototype);

            var app =  apps?.Data?.FirstOrDefault(candidate => candidate.Attributes.LicenseType == licenseType);

            // The Managed fallback is tried only when data came back, no exact match was found and
            // the request was not already for Managed. A null response or a null Data collection
            // ends in the exception below.
            if (apps?.Data != null && app == null && licenseType != LicenseType.Managed)
            {
                app = apps.Data.FirstOrDefault(candidate => candidate.Attributes.LicenseType == LicenseType.Managed);
            }

            if (app == null)
            {
                throw new Exception(
                    $"No app found with prototype {prototype} and license type {licenseType}");
            }

            return app;
        }

        public string GetPrototypeByAppId(string appId)
        {
            // Returns null when the remote resource returns no app for the id.
            return appRemoteResource.Get(appId)?.Attributes.Prototype;
        }
    }
}
