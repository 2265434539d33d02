/*
 * Decides whether the antivirus package is installed and whether it is rolled back. It is skipped
 * when the install decision forbids it or when the Endpoint Protection precondition holds. That is
 * the opposite of EndpointProtectionSdkPackageFilter's test, so when installing is allowed and
 * both read the same precondition value, exactly one package is kept.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IPackageFilter))]
    [ExportEx(typeof(IRollbackPackageFilter))]
    public class AntivirusPackageFilter : IPackageFilter, IRollbackPackageFilter
    {
        private readonly IAntivirusInstallDecision _installDecision;
        private readonly IEndpointProtectionPrecondition _epPrecondition;
        private readonly IExperimentProvider _experimentProvider;

        public AntivirusPackageFilter(IAntivirusInstallDecision installDecision, IEndpointProtectionPrecondition epPrecondition, IExperimentProvider experimentProvider)
        {
            _installDecision = installDecision;
            _epPrecondition = epPrecondition;
            _experimentProvider = experimentProvider;
        }

        public string PackageId => "antivirus";

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            return !_installDecision.IsAllowed || _epPrecondition.IsMet;
        }

        public bool ShouldSkipRollback(PackageInfo packageInfo)
        {
            // Rollback is skipped whenever the Launcher2Spotlight experiment is active; the
            // package argument is not consulted.
            return _experimentProvider.HasExperiment(KnownExperiments.Launcher2Spotlight);
        }
    }
}
