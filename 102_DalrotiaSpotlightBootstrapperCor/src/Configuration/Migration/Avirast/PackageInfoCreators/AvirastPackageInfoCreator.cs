/*
 * Builds the package description for installing the main suite in migration mode. Create gathers
 * the download location, the silent installer arguments, the accepted exit codes, temp-variable
 * overrides and a post-install callback. GetLanguageId adds an optional language argument taken
 * from the culture provider. PostInstallAction is handed over as a delegate, so none of its work
 * happens during Create. When it runs, it stores the installation result and, on success, may
 * trigger migration cleanup.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.MigrationCleanup;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators
{
    [ExportEx(typeof(IAvirastPackageInfoCreator))]
    public class AvirastPackageInfoCreator : IAvirastPackageInfoCreator
    {
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly IEndpointProtectionSdkDetector _endpointProtectionSdkDetector;
        private readonly IAvirastMigrationCleanup _avirastMigrationCleanup;
        private readonly IAvirastInstallationState _avirastInstallationState;
        private readonly ICurrentCultureProvider _currentCultureProvider;

        public AvirastPackageInfoCreator(IFileSystemUtils fileSystemUtils, IEndpointProtectionSdkDetector endpointProtectionSdkDetector,
                                         IAvirastMigrationCleanup avirastMigrationCleanup, IAvirastInstallationState avirastInstallationState,
                                         ICurrentCultureProvider currentCultureProvider)
        {
            _fileSystemUtils = fileSystemUtils;
            _endpointProtectionSdkDetector = endpointProtectionSdkDetector;
            _avirastMigrationCleanup = avirastMigrationCleanup;
            _avirastInstallationState = avirastInstallationState;
            _currentCultureProvider = currentCultureProvider;
        }

        /// <summary>
        /// The current directory is read each time Create runs and placed in quotes after
        /// /tmp-path. The language argument is appended directly after the closing quote, so
        /// GetLanguageId supplies its own leading space. Both listed exit codes count as success
        /// and differ only in their third flag.
        /// </summary>
        public Engine.Configuration.PackageInfo Create(BackendEnvironment environment, RunMode runMode)
        {
            // TEMP and TMP are set to the literal placeholder text {currentDirectory}, not to a
            // resolved path, unlike /tmp-path, which is resolved here.
            return new ApplicationPackageInfo
            {
                PackageId = "avirast",
                DetectionInfo = AvirastDetector.DetectionInfo,
                WhenInstalled = DeployAction.Always,

                DownloadInfo = new DownloadInfo(new Uri($"https://{DalrotiaHostedPackageSettings.GetPackageDomain(environment)}/download/spotlight-windows-bootstrapper/dalrotia_suite_online_setup.exe"), 1307152L, null, null, false),
                InstallInfo = new InstallInfo
                {
                    Arguments = $"/silent /migration /tmp-path:\"{_fileSystemUtils.GetCurrentDirectory()}\"{GetLanguageId()}",
                    AverageDuration = TimeSpan.FromMinutes(2),
                    InstallerType = InstallerType.Self,
                    RequiredCertificates = null,
                    Timeout = TimeSpan.FromMinutes(10),
                    ExitCodes = new ExitCodeDescriptionDictionary(new[]
                                                                  {
                                                                      new ExitCodeDescription(111111,
                                                                                              OperationOutcome.Success, false),
                                                                      new ExitCodeDescription(44080,
                                                                                              OperationOutcome.Success, true)
                                                                  }),
                    EnvironmentVariables = new Dictionary<string, string>
                                           {
                                               { "TEMP", "{currentDirectory}" },
                                               { "TMP", "{currentDirectory}" }
                                           },
                    PostInstallAction = PostInstallAction
                }
            };
        }

        /// <summary>
        /// Prefers the last logged-on user's culture and falls back to the machine language. If
        /// neither is available it returns an empty string, so no /lang-id argument is emitted.
        /// Example: a culture of en-US (LCID 1033) yields " /lang-id:1033", and the leading space
        /// separates it from the quoted path before it.
        /// </summary>
        private string GetLanguageId()
        {
            var culture = _currentCultureProvider.GetLastLoggedOnUserCulture() ?? _currentCultureProvider.GetLocalMachineLanguageCulture();
            return culture == null ? string.Empty : $" /lang-id:{culture.LCID}";
        }

        /// <summary>
        /// Tries to set the reboot-pending marker only when the result asks for a restart. If that
        /// fails, the stored result is downgraded to unsuccessful and a set_reboot_pending=failed
        /// tracking property is returned. Otherwise the returned list is empty.
        /// </summary>
        private IEnumerable<TrackingProperty> PostInstallAction(OperationResult operationResult)
        {
            var trackingProperties = new List<TrackingProperty>();

            var isInstallationSuccessful = operationResult.Outcome == OperationOutcome.Success;

            if (operationResult.IsRestartRequired && !_avirastInstallationState.TrySetRebootPending())
            {
                isInstallationSuccessful = false;
                trackingProperties.Add(new TrackingProperty("set_reboot_pending", "failed"));
            }

            _avirastInstallationState.StoreInstallationResult(isInstallationSuccessful);

            // Cleanup checks the raw outcome, not the downgraded flag. Example: a successful run
            // that needs a restart but fails to set the marker is stored as unsuccessful, yet it
            // still gets the cleanup fallback and the product hint removal if the endpoint
            // protection SDK is not detected. The fallback is created before the hints are
            // removed.
            if (operationResult.Outcome == OperationOutcome.Success && !_endpointProtectionSdkDetector.IsInstalled())
            {
                _avirastMigrationCleanup.CreateCleanupFallback();
                _avirastMigrationCleanup.RemoveProductHints();
            }

            return trackingProperties;
        }
    }
}
