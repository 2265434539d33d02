/*
 * Keeps the protectionsdk package only when the antivirus install decision allows it and the
 * Endpoint Protection precondition is met; otherwise ShouldSkip returns true.
 * AntivirusPackageFilter skips when the precondition is met instead, so the two packages divide
 * between them.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IPackageFilter))]
    public class EndpointProtectionSdkPackageFilter : IPackageFilter
    {
        private readonly IEndpointProtectionPrecondition _precondition;
        private readonly IAntivirusInstallDecision _installDecision;

        public EndpointProtectionSdkPackageFilter(
            IEndpointProtectionPrecondition precondition,
            IAntivirusInstallDecision installDecision)
        {
            _precondition = precondition;
            _installDecision = installDecision;
        }

        public string PackageId => "protectionsdk";

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            return !_installDecision.IsAllowed || !_precondition.IsMet;
        }
    }
}
