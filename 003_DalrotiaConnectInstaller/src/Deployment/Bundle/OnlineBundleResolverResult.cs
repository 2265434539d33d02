/*
 * Carries what OnlineBundleResolver fetched: the resource id, the requested app or bundle
 * attributes, and the attributes of the apps it contains. OnlineBundleResolverResultConverter
 * turns it into a BundleInfo.
 */
using System.Collections.Generic;
using Dalrotia.Connect.Installer.REST.Models;

namespace Dalrotia.Connect.Installer.Deployment.Bundle
{
    using App = Dalrotia.Connect.Installer.REST.Models.App;

    public class OnlineBundleResolverResult
    {
        public string BundleId { get; set; }
        public App BundleInfo { get; set; }
        public IEnumerable<App> BundledApps { get; set; }

        public OnlineBundleResolverResult(string bundleId, App bundleInfo, IEnumerable<App> bundledApps)
        {
            BundleId = bundleId;
            BundleInfo = bundleInfo;
            BundledApps = bundledApps;
        }
    }
}
