/*
 * Package filter for the "protectionsdk" package that skips it unless the antivirus install
 * decision allows it and the endpoint-protection precondition is met; ExportEx registers it under
 * IPackageFilter.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIoc.Attributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IPackageFilter))]
    public class ProtectionSdkPackageFilter : IPackageFilter
    {
        private readonly IEndpointProtectionPrecondition _precondition;
        private readonly IAntivirusInstallDecision _installDecision;

        public ProtectionSdkPackageFilter(IEndpointProtectionPrecondition precondition, IAntivirusInstallDecision installDecision)
        {
            _precondition = precondition;
            _installDecision = installDecision;
        }

        public string PackageId => "protectionsdk";

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            // The packageInfo argument is ignored; for example, IsAllowed true with IsMet false
            // gives true, so the package is skipped.
            return !_installDecision.IsAllowed || !_precondition.IsMet;
        }
    }
}
