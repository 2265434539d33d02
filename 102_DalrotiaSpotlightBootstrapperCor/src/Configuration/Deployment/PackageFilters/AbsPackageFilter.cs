/*
 * Skips the abs package for paid bundle ids. All the logic is in
 * PaidLicenseBrowserExtensionFilterBase; this class only supplies the package id.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IPackageFilter))]
    public sealed class AbsPackageFilter : PaidLicenseBrowserExtensionFilterBase
    {
        public AbsPackageFilter(ISetupFileNameInfoProvider fileNameInfoProvider)
            : base(fileNameInfoProvider)
        {
        }

        public override string PackageId => "abs";
    }
}
