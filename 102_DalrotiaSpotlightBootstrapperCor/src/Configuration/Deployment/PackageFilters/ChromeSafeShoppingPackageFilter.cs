/*
 * Skips the Chrome safe shopping package for paid bundle ids. The bundle check comes entirely from
 * PaidLicenseBrowserExtensionFilterBase; only the package id is set here.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IPackageFilter))]
    public sealed class ChromeSafeShoppingPackageFilter : PaidLicenseBrowserExtensionFilterBase
    {
        public ChromeSafeShoppingPackageFilter(ISetupFileNameInfoProvider fileNameInfoProvider) 
            : base(fileNameInfoProvider)
        {
        }

        public override string PackageId => "safeshopping.chrome";
    }
}
