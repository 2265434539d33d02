/*
 * Base for packages that run one downloaded migration tool with different action verbs. Each
 * subclass fixes the package id, action, optional flag and log path through the constructor.
 * Create turns these into a package whose download comes from ISettingsMigrationToolInfo. The
 * post-install callback stores the tool's exit code in the bootstrapper registry under the package
 * id. A package filter, such as the settings one, reads that same key to skip the package on later
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    internal class MigrationToolPackageInfoCreator
    {
        private readonly IBootstrapperRegistry _bootstrapperRegistry;
        private readonly IAvirastMigrationLogs _avirastMigrationLogs;
        private readonly ISettingsMigrationToolInfo _settingsMigrationToolInfo;
        private readonly string _packageId;
        private readonly string _action;
        private readonly bool _optional;
        private readonly string _logFilePath;

        public MigrationToolPackageInfoCreator(string packageId, string action, bool optional, string logFilePath, IBootstrapperRegistry bootstrapperRegistry,
                                               IAvirastMigrationLogs avirastMigrationLogs, ISettingsMigrationToolInfo settingsMigrationToolInfo)
        {
            _packageId = packageId;
            _action = action;
            _optional = optional;
            _logFilePath = logFilePath;
            _bootstrapperRegistry = bootstrapperRegistry;
            _avirastMigrationLogs = avirastMigrationLogs;
            _settingsMigrationToolInfo = settingsMigrationToolInfo;
        }

        public Engine.Configuration.PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // The arguments are joined with single spaces in this order; for the settings variant:
            // MigrateSettings --log-file-path="<log>" --actions-log-dir="<dir>". The actions log
            // directory is read on each Create call, while the log file path was fixed at
            // construction.
            var arguments = new List<string>
                            {
                                _action,
                                $"--log-file-path=\"{_logFilePath}\"",
                                $"--actions-log-dir=\"{_avirastMigrationLogs.ActionsLibraryLogFileDir}\""
                            };

            return new ApplicationPackageInfo
            {
                PackageId = _packageId,
                DetectionInfo = new NeverDetectedInfo(), // this is always installed to collect all relevant migration logs
                DownloadInfo = _settingsMigrationToolInfo.GetDownloadInfo(environment),
                Optional = _optional,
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
        /// Writes the exit code whatever the outcome, so a failing run still leaves a registry
        /// entry. Returns no tracking properties.
        /// </summary>
        private IEnumerable<TrackingProperty> PostInstallAction(OperationResult result)
        {
            _bootstrapperRegistry.Write(_packageId, result.ExitCode);
            return Enumerable.Empty<TrackingProperty>();
        }
    }
}
