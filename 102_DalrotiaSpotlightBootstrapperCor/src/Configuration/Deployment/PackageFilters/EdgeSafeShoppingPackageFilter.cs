/*
 * Skips the Edge safe shopping package for paid bundle ids. The check is inherited from
 * PaidLicenseBrowserExtensionFilterBase; this class only sets the package id.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IPackageFilter))]
    public sealed class EdgeSafeShoppingPackageFilter : PaidLicenseBrowserExtensionFilterBase
    {
        public EdgeSafeShoppingPackageFilter(ISetupFileNameInfoProvider fileNameInfoProvider) 
            : base(fileNameInfoProvider)
        {
        }

        public override string PackageId => "safeshopping.edge";
    }
}
