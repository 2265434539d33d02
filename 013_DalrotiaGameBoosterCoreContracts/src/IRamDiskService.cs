using System.ComponentModel;
using static Dalrotia.GameBooster.Core.Contracts.RamDiskArgs;

namespace Dalrotia.GameBooster.Core.Contracts
{
    /// <summary>
    /// RAM disk lifecycle: check with CanCreateRamDisk, then create, then remove with
    /// RemoveRamDiskArgs. Its save flags default to true.
    /// </summary>
    public interface IRamDiskService : IBoostable
    {
        /// <summary>
        /// Create and mount a new RAM disk.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        BoostResponse CreateRamDisk(CreateRamDiskArgs args);

        /// <summary>
        /// Unmount and remove the RAM disk.  Wil revert changes made within the ram disk.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        DefaultResponse RemoveRamDisk(RemoveRamDiskArgs args);

        /// <summary>
        /// Determine if a RAM disk can be created.  Use before calling CreateRamDisk.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        DefaultResponse CanCreateRamDisk(CreateRamDiskArgs args);

        /// <summary>
        /// Get the largest amount of extra RAM disk space available.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        ExtraRamDiskSpaceResponse GetMaxAvailableRamDiskExtraSpaceInMB(SelectedGameArgs args);

        /// <summary>
        /// Determine if there is enough memory available on the disk for the RAM disk.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        DefaultResponse HasEnoughDiskSpace(CreateRamDiskArgs args);

        /// <summary>
        /// Determine if game path is not on the RamDisk excluded path list.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        DefaultResponse IsNotHardcodeExcluded(CreateRamDiskArgs args);

        /// <summary>
        /// Delete the image file from disk.
        /// </summary>
        /// <param name="game"></param>
        DefaultResponse DeleteImageFile(SelectedGameArgs game);

        /// <summary>
        /// Save the RAM disk as an image file.  Can only be called when the ram disk is mounted.
        /// </summary>
        /// <param name="args"></param>
        DefaultResponse SaveDiskImage(SelectedGameArgs args);

        /// <summary>
        /// Same response type as IBoostStateService.GetBoostState.
        /// </summary>
        BoostStateResponse GetBoostState();

        /// <summary>
        /// Takes the same RemoveRamDiskArgs as RemoveRamDisk.
        /// </summary>
        DefaultResponse CreateRestoreScriptRamDisk(RemoveRamDiskArgs args);

        event ProgressChangedEventHandler ProgressChanged;
    }
}
