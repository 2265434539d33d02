/*
 * Produces the DeploymentInfo objects that list the packages the bootstrapper handles. Every
 * injected package info creator is called with the environment from the program options and the
 * current run mode. Each resulting application package may then be rewritten by the program's
 * configuration override. The public builders differ in which packages they keep (those passing
 * the filter rules, an explicit id set, or all of them) and in whether verification info and an
 * install comparer are attached. Nothing is cached, so each call re-runs every creator.
 */
using System.Collections.Generic;
using System.Linq;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    [ExportEx(typeof(IDeploymentInfoCreator))]
    [ExportEx(typeof(IPackagesProvider))]
    internal sealed class DeploymentInfoCreator : IDeploymentInfoCreator, IPackagesProvider
    {
        /// <summary>
        /// Creator order is kept throughout, so it fixes the order of PackageInfos in every result.
        /// </summary>
        private readonly IList<IPackageInfoCreator> _packageInfoCreators;
        /// <summary>
        /// Looked up by PackageId; when several filters share an id, only the first in list order
        /// is asked.
        /// </summary>
        private readonly IList<IPackageFilter> _packageFilters;
        private readonly IRunModeProvider _runModeProvider;
        private readonly IProgramOptions _programOptions;
        private readonly IVerificationInfoCreator _verificationInfoCreator;

        public DeploymentInfoCreator(
            IList<IPackageInfoCreator> packageInfoCreators,
            IList<IPackageFilter> packageFilters,
            IRunModeProvider runModeProvider,
            IProgramOptions programOptions,
            IVerificationInfoCreator verificationInfoCreator)
        {
            _packageInfoCreators = packageInfoCreators;
            _packageFilters = packageFilters;
            _runModeProvider = runModeProvider;
            _programOptions = programOptions;
            _verificationInfoCreator = verificationInfoCreator;
        }

        public DeploymentInfo CreateDeploymentInfo()
        {
            // A package is dropped only when its first matching filter's ShouldSkip returns true.
            // With no filter for its id, the null-conditional yields null, which is not true, so
            // the package stays.
            return new DeploymentInfo
            {
                PackageInfos = _packageInfoCreators
                    .Select(CreatePackageInfo)
                    .Where(packageInfo => _packageFilters.FirstOrDefault(item => item.PackageId == packageInfo.PackageId)?.ShouldSkip(packageInfo) != true)
                    .ToList(),
                VerificationInfo = _verificationInfoCreator.Create(),
                PackageInfoComparer = new InstallPackageInfoComparer()
            };
        }

        /// <summary>
        /// Ignores the filters and keeps packages whose id is in the set, using the HashSet's
        /// default case-sensitive ordinal match. Duplicate ids collapse and ids with no creator are
        /// silently ignored. Output follows creator order, not the order of packageIds.
        /// </summary>
        public DeploymentInfo CreateForPackageIds(IEnumerable<string> packageIds)
        {
            var packageIdsSet = new HashSet<string>(packageIds);
            return new DeploymentInfo
            {
                PackageInfos = _packageInfoCreators
                    .Select(CreatePackageInfo)
                    .Where(packageInfo => packageIdsSet.Contains(packageInfo.PackageId))
                    .ToList(),
                VerificationInfo = _verificationInfoCreator.Create(),
                PackageInfoComparer = new InstallPackageInfoComparer()
            };
        }

        /// <summary>
        /// Keeps every package with overrides applied, but leaves VerificationInfo and
        /// PackageInfoComparer unset, unlike the other two builders.
        /// </summary>
        public DeploymentInfo CreateUnfiltered()
        {
            return new DeploymentInfo
            {
                PackageInfos = GetAllPackages().ToList()
            };
        }

        public PackageInfo[] GetAllPackages()
        {
            return _packageInfoCreators
                .Select(CreatePackageInfo)
                .ToArray();
        }

        private PackageInfo CreatePackageInfo(IPackageInfoCreator infoCreator)
        {
            return OverrideConfiguration(
                infoCreator.Create(
                    _programOptions.Environment,
                    _runModeProvider.RunMode),
                _programOptions.ConfigurationOverride
            );
        }

        /// <summary>
        /// Mutates the given application package in place and returns the same instance rather than
        /// a copy.
        /// </summary>
        private PackageInfo OverrideConfiguration(PackageInfo packageInfo, ConfigurationOverride externalConfiguration)
        {
            if (externalConfiguration == null)
            {
                return packageInfo;
            }

            // Extension and other non-application packages pass through untouched, as do
            // application packages with no override entry for their id.
            if (!(packageInfo is ApplicationPackageInfo applicationPackageInfo))
            {
                return packageInfo;
            }

            if (externalConfiguration.TryGetPackageInfoOverride(applicationPackageInfo.PackageId,
                    out var overrides))
            {
                // A null or empty URL list keeps the original download. Otherwise only the URLs
                // change, while the size estimate and custom target file name are carried over.
                if (overrides.DownloadUrls?.Any() == true)
                {
                    applicationPackageInfo.DownloadInfo = new DownloadInfo(overrides.DownloadUrls,
                        applicationPackageInfo.DownloadInfo.EstimatedSizeInBytes,
                        applicationPackageInfo.DownloadInfo.CustomTargetFileName);
                }


                if (overrides.CommandLineParameters != null)
                {
                    // The single override string goes to the install or the uninstall arguments
                    // according to the current action; any other action leaves both unchanged.
                    switch (_programOptions.Action)
                    {
                        case BootstrapperAction.Uninstall:
                            applicationPackageInfo.UninstallInfo.Arguments = overrides.CommandLineParameters;
                            break;
                        case BootstrapperAction.Install:
                            applicationPackageInfo.InstallInfo.Arguments = overrides.CommandLineParameters;
                            break;
                    }
                }
            }

            return applicationPackageInfo;
        }
    }
}
