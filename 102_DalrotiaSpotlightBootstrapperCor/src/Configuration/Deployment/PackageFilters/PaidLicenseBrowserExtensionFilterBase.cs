/*
 * Base for browser extension filters that skip their package when the setup file name carries a
 * paid bundle id. Subclasses only supply the package id.
 */
using System;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    public abstract class PaidLicenseBrowserExtensionFilterBase : IPackageFilter
    {
        private readonly string[] _paidBundleIds = {"aapd0", "aapd5", "aps10", "aps20", "aps30", "isec0"};
        private readonly ISetupFileNameInfoProvider _fileNameInfoProvider;

        protected PaidLicenseBrowserExtensionFilterBase(ISetupFileNameInfoProvider fileNameInfoProvider)
        {
            _fileNameInfoProvider = fileNameInfoProvider;
        }

        public abstract string PackageId { get; }

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            var bundleId = _fileNameInfoProvider.SetupFileNameInfo.BundleId;
            // The comparison is case-insensitive, so "APS10" also skips. Any id outside the six
            // listed, including null, keeps the package. The id is read from the provider on every
            // call.
            return _paidBundleIds.Contains(bundleId, StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
