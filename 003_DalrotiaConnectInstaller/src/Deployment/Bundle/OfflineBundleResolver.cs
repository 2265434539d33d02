/*
 * Builds a BundleInfo without the network. The id string is parsed case-insensitively into the
 * BundleId enum, and the BundleConfigurationAttribute on that enum field supplies the name,
 * license type and product prototypes. Products that CanBeInstalled rejects are dropped.
 */
using System;
using System.Linq;
using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Extensions;
using Dalrotia.Connect.Installer.REST;
using Dalrotia.Connect.Installer.REST.Models;

namespace Dalrotia.Connect.Installer.Deployment.Bundle
{
    public static class OfflineBundleResolver
    {
        public static BundleInfo ResolveBundle(string bundleIdString)
        {
            var bundleId = ResolveBundleId(bundleIdString);
            var bundleInfoAttribute = bundleId.GetAttribute<BundleConfigurationAttribute>();
            var products = bundleInfoAttribute.Products
                .Select(p => (IProductInfo) AppInfo.CreateFromPrototype(p, bundleInfoAttribute.LicenseType));

            // Keeps the caller's original string as the id, not the parsed enum name.
            return new BundleInfo(bundleIdString, bundleInfoAttribute.Name, AppType.Bundle,
                products.Where(p => p.CanBeInstalled())
                    .ToList()
            );
        }

        private static BundleId ResolveBundleId(string bundleIdString)
        {
            // Numeric strings can parse to values with no enum member, hence IsDefined. Anything
            // unknown falls back to Undefined.
            if (!Enum.TryParse(bundleIdString, true, out BundleId bundleId) || !Enum.IsDefined(typeof(BundleId), bundleId))
            {
                bundleId = BundleId.Undefined;
            }

            return bundleId;
        }
    }
}
