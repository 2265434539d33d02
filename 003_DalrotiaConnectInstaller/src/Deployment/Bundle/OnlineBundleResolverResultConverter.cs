/*
 * Converts an online resolver result into a BundleInfo. A single app becomes a one-item list
 * carrying only its prototype and license type, while a bundle's apps are reduced to one per
 * prototype. Each app becomes product info through IAppInfoCreator. Prototypes it can't parse and
 * products that can't be installed are skipped. The result keeps the resource id and its display
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.REST;
using Dalrotia.Connect.Installer.REST.Models;

namespace Dalrotia.Connect.Installer.Deployment.Bundle
{
    using App = Dalrotia.Connect.Installer.REST.Models.App;

    public class OnlineBundleResolverResultConverter
    {
        private readonly IAppInfoCreator appInfoCreator;

        public OnlineBundleResolverResultConverter(IAppInfoCreator appInfoCreator)
        {
            this.appInfoCreator = appInfoCreator;
        }

        public BundleInfo ToBundleInfo(OnlineBundleResolverResult onlineBundleResolverResult)
        {
            var apps = onlineBundleResolverResult.BundleInfo.Type == AppType.App ? 
                new List<App>{new App{Prototype = onlineBundleResolverResult.BundleInfo.Prototype, LicenseType = onlineBundleResolverResult.BundleInfo.LicenseType}} : 
                onlineBundleResolverResult.BundledApps.DistinctBy(app => app.Prototype);
            
            var products = new List<IProductInfo>();
            foreach (var app in apps)
            {
                if (appInfoCreator.TryCreateFromPrototype(app.Prototype, app.LicenseType, out var appInfo))
                {
                    if (appInfo.CanBeInstalled())
                    {
                        products.Add(appInfo);
                    }
                }
            }

            // The name is null when the resource carries no display data.
            var bundleInfo = new BundleInfo(onlineBundleResolverResult.BundleId, onlineBundleResolverResult.BundleInfo.Resource?.ConnectDisplayName,
                onlineBundleResolverResult.BundleInfo.Type, products);
            
            ValidateBundle(bundleInfo);
            return bundleInfo;
        }

        private void ValidateBundle(BundleInfo bundleInfo)
        {
            // Only a single app with nothing installable fails here; a bundle with no installable
            // products is returned with an empty list.
            if (bundleInfo.Type == AppType.App && !bundleInfo.Products.Any())
            {
                throw new Exception($"Bundle {bundleInfo.BundleId} is an unknown app");
            }
        }
    }
}
