/*
 * Error codes a boost can end with. The primary names run from NoError = 0 to BoostingCancelled =
 * 12, each name after Unknown being one more than the last. The alias names reuse those same
 * numbers.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public enum BoostError
    {
        NoError = 0,
        Unknown = 1,
        CantLoadRamDiskDriver,
        GameIsAlreadyLoaded,
        InvalidGameInfo,
        NotEnoughMemory,
        GameImageNotFound,
        CantCreateNewImage,
        CantGetMountPoint,
        CantCopyFilesToRamDisk,
        CantCreateDevice,
        BoostingCancelled,
        // The names the UI's GameStarter reads the same errors under.
        Success = NoError,
        /// <summary>
        /// An alias shares its target's number, so ToString on such a value may print either name.
        /// A switch also can't use both names as case labels.
        /// </summary>
        LoadDriverFailure = CantLoadRamDiskDriver,
        GameAlreadyLoaded = GameIsAlreadyLoaded,
        CantCreateImage = CantCreateNewImage,
        NoMountPoint = CantGetMountPoint,
        CopyFilesFailure = CantCopyFilesToRamDisk,
        DeviceCreateFailure = CantCreateDevice,
        // The names the RAM-disk service (012) returns them under.
        no = NoError,
        notOptimizedByRamDisk = GameIsAlreadyLoaded,
        couldNotLoadImdiskDriver = CantLoadRamDiskDriver,
        invalidArgs = InvalidGameInfo,
        notEnoughMemory = NotEnoughMemory,
        gameFolderEmpty = GameImageNotFound,
        couldNotCreateNewImg = CantCreateNewImage,
        /// <summary>
        /// This and couldNotCreateNewImg both map to CantCreateNewImage, so the value alone can't
        /// tell a failed save from a failed create.
        /// </summary>
        couldNotSaveImg = CantCreateNewImage,
        noMountPoint = CantGetMountPoint,
        errWhileCopy = CantCopyFilesToRamDisk,
        createRamDisk = CantCreateDevice
    }
}
