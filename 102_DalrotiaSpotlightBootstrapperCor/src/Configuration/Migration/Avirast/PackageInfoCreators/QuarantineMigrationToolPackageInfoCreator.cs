/*
 * Builds the package that runs the quarantine migration tool. Create assembles the command line
 * from the endpoint protection paths and the quarantine log path, resolves its own download
 * location through the download source provider, and marks the package optional. The post-install
 * callback records the exit code in the bootstrapper registry under the same id that
 * QuarantineMigrationToolPackageFilter reads. Once a result is stored, later runs skip the
 * package.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    [ExportEx(typeof(IMigrationToolPackageInfoCreator))]
    internal class QuarantineMigrationToolPackageInfoCreator : IMigrationToolPackageInfoCreator
    {
        private readonly IEndpointProtectionConfiguration _endpointProtectionConfiguration;
        private readonly IBootstrapperRegistry _bootstrapperRegistry;
        private readonly IAvirastMigrationLogs _avirastMigrationLogs;
        private readonly IDownloadSourceProvider _downloadSourceProvider;
        /// <summary>
        /// Must equal the filter's PackageId; if they differ, the tool would run again after a
        /// result has been recorded.
        /// </summary>
        private readonly string _packageId = "quarantine-migration-tool";

        public QuarantineMigrationToolPackageInfoCreator(IEndpointProtectionConfiguration endpointProtectionConfiguration,
                                                         IBootstrapperRegistry bootstrapperRegistry, IAvirastMigrationLogs avirastMigrationLogs,
                                                         IDownloadSourceProvider downloadSourceProvider)
        {
            _endpointProtectionConfiguration = endpointProtectionConfiguration;
            _bootstrapperRegistry = bootstrapperRegistry;
            _avirastMigrationLogs = avirastMigrationLogs;
            _downloadSourceProvider = downloadSourceProvider;
        }

        public Engine.Configuration.PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // The migrate verb always comes first. The quarantine directory option and the license
            // file option follow, each only when its path is non-empty, and the log file path
            // option comes last. The pieces are joined with single spaces below.
            var arguments = new List<string> { "migrate" };

            var quarantineDirectory = _endpointProtectionConfiguration.QuarantineDirectory;

            if (!string.IsNullOrEmpty(quarantineDirectory))
            {
                arguments.Add($"--dalrotia-quarantine-directory=\"{quarantineDirectory}\"");
            }

            var eppLicenseFilePath = _endpointProtectionConfiguration.EppLicenseFilePath;

            if (!string.IsNullOrEmpty(eppLicenseFilePath))
            {
                arguments.Add($"--dalrotia-epp-license-file=\"{eppLicenseFilePath}\"");
            }

            arguments.Add($"--log-file-path=\"{_avirastMigrationLogs.QuarantineLogFilePath}\"");

            return new ApplicationPackageInfo
            {
                PackageId = _packageId,
                DetectionInfo = new NeverDetectedInfo(), // this is always installed to collect all relevant migration logs
                DownloadInfo = GetDownloadInfo(environment),
                Optional = true,
                InstallInfo = new InstallInfo
                {
                    Arguments = string.Join(" ", arguments.ToArray()),
                    AverageDuration = TimeSpan.FromMinutes(1),
                    InstallerType = InstallerType.Self,
                    Timeout = TimeSpan.FromMinutes(10),
                    PostInstallAction = PostInstallAction
                }
            };
        }

        /// <summary>
        /// Stores the exit code regardless of outcome and returns no tracking properties.
        /// </summary>
        private IEnumerable<TrackingProperty> PostInstallAction(OperationResult result)
        {
            _bootstrapperRegistry.Write(_packageId, result.ExitCode);
            return Enumerable.Empty<TrackingProperty>();
        }

        /// <summary>
        /// Resolves the domain from both the backend environment and the current download source,
        /// so one environment can map to different hosts depending on the source. The file name
        /// here is fixed, not chosen by bitness as in SettingsMigrationToolInfo.
        /// </summary>
        private DownloadInfo GetDownloadInfo(BackendEnvironment environment)
        {
            var downloadSource = _downloadSourceProvider.GetDownloadSource();
            var backendDomain = DalrotiaHostedPackageSettings.GetPackageDomain(environment, downloadSource);
            var downloadUrl = $"https://{backendDomain}/download/spotlight-windows-bootstrapper/AvirastMigrationTools.Quarantine.exe";

            return new DownloadInfo(new Uri(downloadUrl), 4257944L, null, null, false);
        }
    }
}
