/*
 * Looks up a bundle or a single app through the backend's /v2/apps resource. A plain app is
 * returned as its own only bundled app. For anything else, each app named in the "apps"
 * relationship is fetched and its attributes collected. A missing resource or missing attributes
 * for the requested id raise OnlineBundleResolverException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalrotia.Connect.Installer.Deployment.Bundle.Exceptions;
using Dalrotia.Connect.Installer.REST;
using Dalrotia.Connect.Installer.REST.Models;

namespace Dalrotia.Connect.Installer.Deployment.Bundle
{
    using App = Dalrotia.Connect.Installer.REST.Models.App;

    public class OnlineBundleResolver
    {
        private readonly IBackendApi backendApi;

        public OnlineBundleResolver(IBackendApi backendApi)
        {
            this.backendApi = backendApi;
        }

        public async Task<OnlineBundleResolverResult> ResolveBundleAsync(string bundleId)
        {
            var bundleInfo = await GetAppAsync(bundleId);

            if (bundleInfo?.Attributes == null)
                throw new OnlineBundleResolverException($"App {bundleId} is not found");

            var bundledApps =
                bundleInfo.Attributes.Type == AppType.App ? new List<App> {bundleInfo.Attributes} : await GetAppsFromBundleRelationshipsAsync(bundleInfo);
            
            return new OnlineBundleResolverResult(bundleInfo.Id, bundleInfo.Attributes, bundledApps);
        }

        private async Task<IEnumerable<App>> GetAppsFromBundleRelationshipsAsync(Acp.Messages.JsonApi.Resource<App> bundleInfo)
        {
            // All app requests run concurrently through Task.WhenAll. If any one fails, awaiting
            // the combined task throws.
            var bundledAppsResources = await Task.WhenAll(
                bundleInfo.GetRelationships("apps").Data
                    .Select(relationship => GetAppAsync(relationship.Id)));

            // Select is lazy, but the resources are already fetched, so enumerating the result
            // makes no further requests.
            return bundledAppsResources.Select(appResource => appResource.Attributes);
        }

        private Task<Acp.Messages.JsonApi.Resource<App>> GetAppAsync(string appId)
        {
            return backendApi.GetAsync<App>("/v2/apps", appId);
        }
    }
}
