/*
 * Controls only the rollback of the connect package. It implements IRollbackPackageFilter and not
 * IPackageFilter, so it has no say over installation. Rollback is skipped whenever the
 * Launcher2Spotlight experiment is active, the same rule AntivirusPackageFilter applies.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IRollbackPackageFilter))]
    public class ConnectClientRollbackPackageFilter : IRollbackPackageFilter
    {
        private readonly IExperimentProvider _experimentProvider;

        public ConnectClientRollbackPackageFilter(IExperimentProvider experimentProvider)
        {
            _experimentProvider = experimentProvider;
        }

        public string PackageId => "connect";

        public bool ShouldSkipRollback(PackageInfo packageInfo)
        {
            return _experimentProvider.HasExperiment(KnownExperiments.Launcher2Spotlight);
        }
    }
}
