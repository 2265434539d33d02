/*
 * Contract for installing and removing the fallback updater, with each outcome reported as a
 * FallbackUpdaterResultCode, and a lookup of the presetup process file path that returns a bool
 * with the path as an out value.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    public interface IFallbackUpdater
    {
        FallbackUpdaterResultCode Install();

        FallbackUpdaterResultCode Uninstall();

        bool TryGetPresetupProcessFilePath(out string filePath);
    }

    public enum FallbackUpdaterResultCode
    {
        Ok,
        /// <summary>
        /// Success is an alias that shares value 0 with Ok, so the two compare equal; the failure
        /// codes that follow are 1 to 9 in declared order.
        /// </summary>
        Success = Ok,
        ServiceStopTimeoutExceeded,
        DestinationDirectoryNotCreated,
        PresetupProcessNotFound,
        PresetupFileNotSecured,
        PresetupFileNotCopied,
        WindowsServiceNotInstalled,
        ScheduledTaskCreationFailed,
        RegistryEntriesNotCreated,
        AnotherInstanceRunning
    }
}
