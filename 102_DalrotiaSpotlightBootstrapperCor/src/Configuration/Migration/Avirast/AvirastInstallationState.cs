/*
 * Keeps two pieces of state and combines them into one success answer: the result of the last
 * install, stored as a flag in the bootstrapper registry, and a reboot-pending marker kept as a
 * file under the Windows Temp folder. StoreInstallationResult writes the flag and
 * TrySetRebootPending creates the marker. IsLastInstallationSuccessful reports success only while
 * the flag is true and the marker file is absent.
 */
using System;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast
{
    [ExportEx(typeof(IAvirastInstallationState))]
    public sealed class AvirastInstallationState : IAvirastInstallationState
    {
        /// <summary>
        /// Value name shared by the read in IsLastInstallationSuccessful and the write in
        /// StoreInstallationResult; both must use this one constant.
        /// </summary>
        private const string LastAvirastInstallationResult = "LastAvirastInstallationResult";

        private readonly ILogger _logger = LoggerFactory.GetLogger<AvirastInstallationState>();
        private readonly IBootstrapperRegistry _bootstrapperRegistry;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly string _pendingRebootFlagFileName;

        public AvirastInstallationState(IBootstrapperRegistry bootstrapperRegistry, IFileSystemUtils fileSystemUtils, IEnvironment environment)
        {
            _bootstrapperRegistry = bootstrapperRegistry;
            _fileSystemUtils = fileSystemUtils;
            _pendingRebootFlagFileName = Path.Combine(environment.GetEnvironmentVariable("windir"),
                                                      @"Temp\Dalrotia.Spotlight.Bootstrapper.AvirastMigration.RebootPending");
        }

        public bool IsLastInstallationSuccessful()
        {
            // false is passed as the default, so a machine with no stored result reads as
            // unsuccessful.
            var isSuccess = _bootstrapperRegistry.Read(LastAvirastInstallationResult, false);
            var hasPendingReboot = IsRebootPending;

            _logger.Debug($"Is last installation successful: {isSuccess}");
            _logger.Debug($"Is Reboot Pending: {hasPendingReboot}");

            // Example: a stored true with the marker file present gives false until the file is
            // gone; a stored false gives false whatever the marker says.
            return isSuccess && !hasPendingReboot;
        }

        public void StoreInstallationResult(bool isSuccessful)
        {
            _bootstrapperRegistry.Write(LastAvirastInstallationResult, isSuccessful);
        }

        public bool IsRebootPending => _fileSystemUtils.FileExists(_pendingRebootFlagFileName);

        public bool TrySetRebootPending()
        {
            try
            {
                _fileSystemUtils.CreateFile(_pendingRebootFlagFileName);
                _fileSystemUtils.ScheduleDeleteAfterReboot(_pendingRebootFlagFileName);

                _logger.Debug("Successfully set reboot pending state.");
                return true;
            }
            catch (Exception ex)
            {
                _logger.Warn($@"Unable to set reboot pending state: {ex.Message}");
                // If CreateFile succeeded but scheduling its removal failed, the file would stay
                // and keep IsRebootPending true; deleting it here avoids that half-set state, and
                // the cleanup swallows its own errors.
                ResetRestartRequiredState();
                return false;
            }
        }

        private void ResetRestartRequiredState()
        {
            try
            {
                _fileSystemUtils.DeleteFile(_pendingRebootFlagFileName);
                _logger.Debug("Successfully reset reboot pending state");
            }
            catch (Exception ex)
            {
                _logger.Warn($@"Unable to reset reboot pending state: {ex.Message}");
            }
        }
    }
}
