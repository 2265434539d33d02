/*
 * Registered with DryIoc's ExportEx as an IPackageFilter for the package id "connect": it never
 * asks to skip the package itself, and asks to skip its rollback only while the provider reports
 * the Launcher2Spotlight experiment.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IPackageFilter))]
    public class ConnectClientPackageFilter : IPackageFilter
    {
        private readonly IExperimentProvider _experimentProvider;

        public ConnectClientPackageFilter(IExperimentProvider experimentProvider)
        {
            _experimentProvider = experimentProvider;
        }

        public string PackageId
        {
            get { return "connect"; }
        }

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            return false;
        }

        public bool ShouldSkipRollback(PackageInfo packageInfo)
        {
            // The experiment is queried on every call, not cached at construction.
            return _experimentProvider.HasExperiment(KnownExperiments.Launcher2Spotlight);
        }
    }
}
