/*
 * Moves a game's files onto an ImDisk RAM disk and back, and reports the state of that boost. The
 * constructor loads the driver in the background. CreateRamDisk checks its preconditions and may
 * first remove an earlier disk. It then either formats a new disk and copies the game in, or
 * mounts an existing image file and waits for it to load. RemoveRamDisk copies the contents back
 * to the renamed original folder, optionally saves the image, and unmounts. The boosted game lives
 * in optimizedGame, which mirrors its name into settings; _isLoaded, _progress and _state are
 * shared by every operation. For shutdown, a restore script can instead be scheduled as a task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Core.Service.Interface;
using LTR.IO.ImDisk;
using Microsoft.Practices.Unity;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32.TaskScheduler;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    /// <summary>
    /// Handles RAM disk functionality to speed game related file access operations.
    /// The game folder will be copied to RAM and the original game folder will be replaced by a junction to the RAM disk.
    /// </summary>
    public class RamDiskService : IRamDiskService, IBoostable
    {
        /// <summary>
        /// Image-file helper; it receives the same game service through the GameService setter.
        /// </summary>
        private readonly ImageHelper _image = new ImageHelper();
        /// <summary>
        /// Set to true only at the end of a successful LoadDriver. The public operations test it
        /// before loading the driver again.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Set while ImDiskDriverInstaller.VerifyInstallation runs, so a concurrent LoadDriver
        /// waits instead of starting a second installation.
        /// </summary>
        private bool _driverInstalling = false;
        /// <summary>
        /// Set after the first installation attempt. If a later LoadDriver still finds no driver,
        /// it logs that the driver is not installed before trying again.
        /// </summary>
        private bool _driverInstallationFinished = false;
        private Game _optimizedGame;
        /// <summary>
        /// Exact, case-sensitive game names that IsNotHardcodeExcluded reports as AccessDenied.
        /// </summary>
        private List<string> _hardcodedExclusionList = new List<string>() { "League of Legends", "Minecraft", "Argo", "Line of Sight", "Survarium", "PlanetSide 2", "Unturned", "PLAYERUNKNOWN'S BATTLEGROUNDS", "H1Z1: King of the Kill" };
        /// <summary>
        /// Relative file name, so the script is written to and resolved against the process's
        /// current directory.
        /// </summary>
        private const string restoreScriptName = "RestoreRamDisk.cmd";
        /// <summary>
        /// Last progress percentage passed to Progress. SubProgress adds scaled copy progress onto
        /// it, and each operation resets it to 0 when done.
        /// </summary>
        private double _progress = 0;
        /// <summary>
        /// Boostable state returned by GetBoostable; every failure path sets its error flag, last
        /// error text, current state and activation flag together.
        /// </summary>
        private BoostableState _state = new BoostableState("RamDiskBoosting", "RamDiskBoostFinished", "RamDiskRestoring", "RamDiskRestoreFinished", "GameSetHyperBoost", "ActivateUltraBoost");
        private Game optimizedGame
        {
            get { return _optimizedGame; }
            // The setter persists the game name under BoostState/GameNameOptimizedByRamDisk,
            // writing an empty string for null. GetBoostState and RemoveRamDisk can therefore
            // rediscover the game after a restart.
            set
            {
                _optimizedGame = value;
                if (value == null)
                {
                    SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.BoostState, Key = "GameNameOptimizedByRamDisk", Value = "" });
                    return;
                }

                SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.BoostState, Key = "GameNameOptimizedByRamDisk", Value = value.Name });
            }
        }
        /// <summary>
        /// Raised by Progress with an integer percentage, and only when that integer changes.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        private IGameService _gameService;
        [Dependency]
        public IUnityContainer _container { private get; set; }
        [Dependency]
        public IGameService GameService
        {
            private get
            {
                return _gameService;
            }
            // Also hands the service to the image helper, so both resolve games the same way.
            set
            {
                _gameService = value;
                _image.GameService = _gameService;
            }
        }

        public ISettingsService _settingsService;
        [Dependency]
        public ISettingsService SettingsService
        {
            private get
            {
                return _settingsService;
            }
            // Also assigns the service to Helper's static SettingsService, so the Helper calls in
            // this class read and write the same settings.
            set
            {
                _settingsService = value;
                Dalrotia.GameBooster.Core.Host.Services.Helper.SettingsService = _settingsService;
            }
        }

        /// <summary>
        /// Checks whether there is enough free RAM to create the RAM disk for the game size,
        /// taking into account the configured extra additional RAM space for the game
        /// </summary>
        /// <param name="args"></param>
        public DefaultResponse CanCreateRamDisk(Contracts.RamDiskArgs.CreateRamDiskArgs args)
        {
            // Delegates to Helper.CanCreateRamDisk. CheckRamDiskPreconditions treats any response
            // other than Success as not enough memory.
            return Helper.CanCreateRamDisk(args, GameService);
        }

        /// <summary>
        /// Deletes the image file of the supplied game
        /// </summary>
        /// <param name="game"></param>
        /// <returns></returns>
        public DefaultResponse DeleteImageFile(Contracts.RamDiskArgs.SelectedGameArgs game)
        {
            return _image.DeleteImageFile(game.Game);
        }

        /// <summary>
        /// Starts LoadDriver as a named background task; until it finishes, _isLoaded stays false
        /// and callers load the driver themselves.
        /// </summary>
        public RamDiskService()
        {
            TaskFactory.Start("LoadRamDiskDriver", () => { _isLoaded = LoadDriver(); });
        }

        /// <summary>
        /// Creates a new ramdisk for the specified game, unless an image file already exists.
        /// </summary>
        /// <param name="game">Game to set ramdisk for.</param>
        /// <returns>Returns null if an error occures.</returns>
        protected bool? CreateNewImage(Contracts.Game game)
        {
            // Total bytes the game folder needs; this is the basis for the disk size.
            long sourceFolderSize = Helper.GetRequiredSpace(game, GameService, false);

            var realImageName = Helper.GetFriendlyName(game.Name);

            // An existing image is not recreated. Returning false tells CreateRamDisk to mount the
            // image file instead of copying the folder.
            if (ImageHelper.ImageExists(game))
            {
                return false;
            }

            try
            {
                Log.Info(LogModules.RamDisk, "!imageExists");

                // Example: a 4,000,000,000-byte game gets 30,000,000 + 10,000,000 = 40,000,000
                // bytes of overhead. The two integer divisions turn 4,040,000,000 bytes into 3852
                // MB, dropping the fraction.
                long overheadSize = GetOverheadSize(sourceFolderSize);

                long imageSizeInMB;
                imageSizeInMB = (sourceFolderSize + overheadSize) / 1024 / 1024;

                // imdisk command line: -a attaches a new disk, -s sets its size in MB and -m its
                // mount point. -p passes format options for a quick NTFS format with 512-byte
                // allocation units, and -o rem marks the disk removable.
                string userArgs = "imdisk -a -s " + imageSizeInMB + "M -m \"" + Helper.GetRamDiskMountPoint(game, true) + "\" -p \"/fs:ntfs /q /y /a:512\" -o rem";

                Log.Info(LogModules.RamDisk, userArgs);

                ProcessStartInfo psi = new ProcessStartInfo("cmd.exe", "/c " + userArgs);
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.RedirectStandardError = true;
                psi.RedirectStandardOutput = true;
                psi.Verb = "runas";
                Log.Info(LogModules.RamDisk, "Process.Start");
                Process proc = Process.Start(psi);
                // Waits at most 300,000 ms (five minutes). A process still running after that
                // counts as failure, the same as a non-zero exit code.
                proc.WaitForExit(300000);
                if (!proc.HasExited || proc.ExitCode != 0)
                {
                    proc.Close();
                    Log.Error(LogModules.RamDisk, "could not create ram disk");
                    return null;
                }
                Log.Info(LogModules.RamDisk, "exit Process");
                proc.Close();

                // A freshly formatted disk puts progress at 20; the folder copy in CreateRamDisk
                // continues from there.
                Progress(20, false);
            }
            catch (Exception e)
            {
                Log.Error(LogModules.RamDisk, e.Message);
                return null;
            }

            // true means a new empty disk was created and must be filled by copying; false means
            // an image exists; null means failure.
            return true;
        }

        /// <summary>
        /// Runs the checks in order and returns the first failure, after marking _state as failed,
        /// Active and not activated. The driver is loaded before the memory and size checks. A game
        /// with zero required space passes only if an image already exists.
        /// </summary>
        protected BoostError CheckRamDiskPreconditions(Contracts.RamDiskArgs.CreateRamDiskArgs args)
        {
            if (optimizedGame != null)
            {
                Log.Error(LogModules.RamDisk, "no optimizedGame");
                _state.ErrorOccured = true;
                _state.CurrentState = BoostableState.State.Active;
                _state.LastError = "BoostError" + BoostError.notOptimizedByRamDisk;
                _state.IsActivated = false;
                return BoostError.notOptimizedByRamDisk;
            }

            if (!_isLoaded && !LoadDriver())
            {
                Log.Error(LogModules.RamDisk, "LoadDriver failed");
                _state.ErrorOccured = true;
                _state.CurrentState = BoostableState.State.Active;
                _state.LastError = "BoostError" + BoostError.couldNotLoadImdiskDriver;
                _state.IsActivated = false;
                return BoostError.couldNotLoadImdiskDriver;
            }

            if (args.Game == null || string.IsNullOrEmpty(args.Game.Name))
            {
                Log.Error(LogModules.RamDisk, "Invalid args to create ram disk");
                _state.ErrorOccured = true;
                _state.CurrentState = BoostableState.State.Active;
                _state.LastError = "BoostError" + BoostError.invalidArgs;
                _state.IsActivated = false;
                return BoostError.invalidArgs;
            }

            if (CanCreateRamDisk(args).Response != EResponse.Success)
            {
                Log.Warning(LogModules.RamDisk, "Not enough memory to create ram disk");
                _state.ErrorOccured = true;
                _state.CurrentState = BoostableState.State.Active;
                _state.LastError = "BoostError" + BoostError.notEnoughMemory;
                _state.IsActivated = false;
                return BoostError.notEnoughMemory;
            }

            if (Helper.GetRequiredSpace(args.Game, GameService, false) == 0 && !ImageHelper.ImageExists(args.Game))
            {
                Log.Error(LogModules.RamDisk, "Invalid args to create ram disk");
                _state.ErrorOccured = true;
                _state.CurrentState = BoostableState.State.Active;
                _state.LastError = "BoostError" + BoostError.gameFolderEmpty;
                _state.IsActivated = false;
                return BoostError.gameFolderEmpty;
            }
            return BoostError.no;
        }

        /// <summary>
        /// Checks the boostable state of the Ram disk service, creates the ram disk and loads the game into it.
        /// </summary>
        /// <param name="args">Game to set ram disk for.</param>
        public BoostResponse CreateRamDisk(Contracts.RamDiskArgs.CreateRamDiskArgs args)
        {
            // Returns Ok only after the disk holds the game; every failure sets _state and returns
            // a BoostResponse with a specific BoostError.
            Log.Any(LogModules.RamDisk, "CreateRamDisk");
            BoostError checkError = CheckRamDiskPreconditions(args);
            if (checkError != BoostError.no)
            {
                return new BoostResponse { Response = EResponse.Fail, Error = checkError };
            }

            // Enforce restore of other game if needed.
            if (SettingsService.IsSettingSet(SettingsSections.BoostState, "OptimizedByRamDisk", "0"))
            {
                // If optimizedGame is null the settings are broken.
                if (optimizedGame == null)
                {
                    // No game name is recorded, so the device cannot be matched to a game; all
                    // ImDisk devices are force-removed instead.
                    unloadAllRamDisks();
                }
                else
                {
                    // Removes the earlier game's disk and writes its contents back to both the
                    // original folder and its image.
                    RemoveRamDisk(new Contracts.RamDiskArgs.RemoveRamDiskArgs
                    {
                        Game = optimizedGame,
                        DeleteImageFile = false,
                        SaveChangesToImage = true,
                        SaveChangesToOriginalFolder = true
                    });
                }
            }

            // The folder recorded under PathOptimizedByRamDisk gets its original name back before
            // the new boost begins.
            if (SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.BoostState, Key = "PathOptimizedByRamDisk", Default = "" }).Value != "")
            {
                Helper.RestoreOriginalFolderName(SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.BoostState, Key = "PathOptimizedByRamDisk", Default = "" }).Value);
            }

            // Turned off for the RAM disk's lifetime; RemoveRamDisk turns it back on after
            // unmounting.
            Helper.DisableLowDiskSpaceCheck();

            #region create a new imagefile and load it into ramdisk
            bool? createNewImage;

            // The flag tells progress listeners whether a new image will be built, which takes the
            // copy path.
            Progress(10, !ImageHelper.ImageExists(args.Game));
            createNewImage = CreateNewImage(args.Game);

            if (createNewImage == null)
            {
                _state.ErrorOccured = true;
                _state.CurrentState = BoostableState.State.Active;
                _state.LastError = "BoostError" + BoostError.couldNotCreateNewImg;
                _state.IsActivated = false;
                return new BoostResponse { Response = EResponse.Fail, Error = BoostError.couldNotCreateNewImg };
            }

            // Inverts the flag: success is true when an image already existed, so the image is
            // mounted instead of the folder being copied.
            bool success = (bool)createNewImage == false;

            Log.Info(LogModules.RamDisk, "createNewImage: " + createNewImage + " from " + success);
            string mountPoint;
            try
            {
                // The mount point is fetched again here; a failure ends the boost with
                // noMountPoint before any data is moved.
                mountPoint = Helper.GetRamDiskMountPoint(args.Game, true);
            }
            catch (Exception e)
            {
                Log.Error(LogModules.RamDisk, string.Format("Error getting ram disk mounting point: {0}", e.Message));
                _state.ErrorOccured = true;
                _state.CurrentState = BoostableState.State.Active;
                _state.LastError = "BoostError" + BoostError.noMountPoint;
                _state.IsActivated = false;
                return new BoostResponse { Response = EResponse.Fail, Error = BoostError.noMountPoint };
            }

            Helper.SaveSettings(null, true, null);

            if (success)// open img and put it in ram disk. 
            {
                try
                {
                    Log.Info(LogModules.RamDisk, "creating disk " + mountPoint);

                    // Passed by ref starting at UInt32.MaxValue, and returned holding the device
                    // number ImDisk used, which is logged below.
                    uint deviceNumber = UInt32.MaxValue;
                    Log.Info(LogModules.RamDisk, "imageExists");
                    FileInfo imageFileInfo = new FileInfo(ImageHelper.GetImageName(args.Game));

                    // The device is sized to the image file and backed by virtual memory (TypeVM),
                    // so ImDisk reads the file into memory. WaitForImage then polls until the
                    // mounted contents are large enough.
                    ImDiskAPI.CreateDevice(
                        imageFileInfo.Length,
                        0u,
                        0u,
                        0u,
                        0L,
                        ImDiskFlags.TypeVM |
                         ImDiskFlags.Removable,
                        imageFileInfo.FullName,
                        false,
                        mountPoint,
                        ref deviceNumber,
                        IntPtr.Zero);


                    Progress(90);
                    Log.Info(LogModules.RamDisk, "disk: " + mountPoint + "(" + deviceNumber + ") created");

                    // If loading stalls, every ImDisk device is removed and the boosted game is
                    // cleared, so no half-loaded disk remains.
                    if (!WaitForImage(args.Game, mountPoint, imageFileInfo.Length))
                    {
                        Log.Error(LogModules.RamDisk, "Error loading image to ram disk");
                        unloadAllRamDisks();
                        optimizedGame = null;
                        _state.ErrorOccured = true;
                        _state.CurrentState = BoostableState.State.Active;
                        _state.LastError = "BoostError" + BoostError.errWhileCopy;
                        _state.IsActivated = false;
                        return new BoostResponse { Response = EResponse.Fail, Error = BoostError.errWhileCopy };
                    }
                }
                catch (Exception e)
                {
                    Log.Error(LogModules.RamDisk, string.Format("Error creating ram disk: {0}", e.Message));
                    unloadAllRamDisks();
                    optimizedGame = null;
                    _state.ErrorOccured = true;
                    _state.CurrentState = BoostableState.State.Active;
                    _state.LastError = "BoostError" + BoostError.createRamDisk;
                    _state.IsActivated = false;
                    return new BoostResponse { Response = EResponse.Fail, Error = BoostError.createRamDisk };
                }
            }
            else //copy game folder to ram disk;
            {
                Log.Info(LogModules.RamDisk, "CopyFolder " + args.Game.FolderPath + " to " + mountPoint);
                // The original folder has been renamed with a trailing underscore, so files are
                // copied from "FolderPath_" into the new disk. Each progress value p is scaled by
                // 0.8 and added to the current progress.
                if (!Helper.CopyFolder(p => SubProgress(p, 0.8), args.Game.FolderPath + "_", mountPoint, false))
                {
                    Log.Error(LogModules.RamDisk, "CopyFolder failed");

                    unloadAllRamDisks();
                    optimizedGame = null;
                    Helper.SaveSettings("", false, null);
                    _state.ErrorOccured = true;
                    _state.CurrentState = BoostableState.State.Active;
                    _state.LastError = "BoostError" + BoostError.errWhileCopy;
                    _state.IsActivated = false;
                    return new BoostResponse { Response = EResponse.Fail, Error = BoostError.errWhileCopy };
                }
            }
            #endregion

            #region try to junction the game folder to the ram disk
            Log.Info(LogModules.RamDisk, "image ready -> save");
            // Setting the property also stores the game name in settings; SaveSettings then
            // records the folder path, which marks this game as boosted.
            optimizedGame = args.Game;
            Helper.SaveSettings(args.Game.FolderPath, true, null);

            // empty state for next action-
            Progress(100);
            // Resets the stored percentage so the next operation's events start again from 0.
            _progress = 0;

            _state.CurrentState = BoostableState.State.Active;
            return new BoostResponse { Response = EResponse.Ok };
            #endregion
        }

        /// <summary>
        /// Polls the mounted directory size once per second until it reaches beta, then returns
        /// true. It returns false after five polls in total (not consecutive) without growth, or on
        /// any exception. The loop has no other exit.
        /// </summary>
        private bool WaitForImage(Game game, string mountPoint, long imageSize)
        {
            var fileSystem = _container.Resolve<IFileSystemBackend>();
            // beta is (400·(imageSize − 30,000,000) − 401·(ExtraRamDiskSpace + 52,428,800)) / 401,
            // using integer division. Example: imageSize 1,030,000,000 with no extra space gives
            // alpha 378,976,051,200 and beta 945,077,434 bytes.
            long alpha = 400L * (imageSize - 30000000L) - 401L * (game.ExtraRamDiskSpace + 52428800);
            long beta = alpha / 401L;
            double folderSize = 0;
            double oldFolderSize = 0;
            int unchangedFolderSizeCount = 0;

            while (true)
            {
                try
                {
                    oldFolderSize = folderSize;
                    folderSize = fileSystem.GetDirectorySize(mountPoint);
                    if (folderSize >= beta)
                    {
                        return true;
                    }
                    // Also counts the first poll if the directory already reports 0 bytes, because
                    // oldFolderSize starts at 0.
                    if (oldFolderSize >= folderSize)
                    {
                        unchangedFolderSizeCount++;
                    }
                    if (unchangedFolderSizeCount >= 5)
                    {
                        // Thrown inside the try so the catch below logs it and the method returns
                        // false.
                        throw new Exception("timeout while waiting until ram disk image is loaded");
                    }
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    Log.Error(LogModules.RamDisk, string.Format("Error loading image to ram disk: {0}", e.Message));
                    return false;
                }
            }
        }

        /// <summary>
        /// Fixed 30,000,000 bytes plus 0.25% of the game size, truncated to whole bytes. Example:
        /// 2,000,000,000 bytes gives 35,000,000.
        /// </summary>
        private long GetOverheadSize(long gameSize)
        {
            return (long)(30000000L + 0.0025 * gameSize);
        }

        /// <summary>
        /// Removes the ram disk by removing the junction and copying the game folder from the ram disk.
        /// Optionally restores the image file with the newest changes from the game folder.
        /// </summary>
        /// <param name="args">Game to remove the ram disk for and what to save or delete.</param>
        public DefaultResponse RemoveRamDisk(Contracts.RamDiskArgs.RemoveRamDiskArgs args)
        {
            Log.Info(LogModules.RamDisk, "RemoveRamDisk");

            var defaultResponse = new DefaultResponse
            {
                Response = EResponse.Ok
            };

            // Without a loaded driver no device can be found or removed, so the method fails
            // before touching any files.
            if (!_isLoaded && !LoadDriver())
            {
                Log.Error(LogModules.RamDisk, "!LoadDriver");
                return new DefaultResponse
                {
                    Response = EResponse.Fail
                };
            }

            // With no game given and none in memory, the game is looked up by the name stored in
            // settings. If that fails, every device is force-removed, settings are cleared, and Ok
            // is returned.
            if (args.Game == null && this.optimizedGame == null)
            {
                this.optimizedGame = this.GameService.GetGames(false, false).Games.Find(g => g.Name == SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.BoostState, Key = "GameNameOptimizedByRamDisk", Default = "" }).Value);
                if (this.optimizedGame == null)
                {
                    Log.Info(LogModules.RamDisk, "no optimizedGame");
                    unloadAllRamDisks();
                    this.optimizedGame = null;
                    Helper.SaveSettings("", false, null);
                    return new DefaultResponse
                    {
                        Response = EResponse.Ok
                    };
                }
            }

            if (args.Game == null)
            {
                args.Game = this.optimizedGame;
            }

            string realImageName = Helper.GetFriendlyName(args.Game.Name);

            int deviceNumber = 0;
            // Finds where the game's disk is mounted and which device it uses; deviceNumber is
            // needed later to save the image.
            string mountPoint = Helper.FindMountedMountPoint(args.Game, out deviceNumber);

            Log.Info(LogModules.RamDisk, "Remove " + realImageName + " -> " + mountPoint);

            // If nothing is mounted, cleanup still runs and Ok is returned. The field is cleared
            // directly, so the stored game name setting is left as it is.
            if (!System.IO.Directory.Exists(mountPoint))
            {
                unloadAllRamDisks();
                this._optimizedGame = null;
                Helper.SaveSettings("", false, null);
                return new DefaultResponse
                {
                    Response = EResponse.Ok
                };
            }

            Progress(10);

            if (args.SaveChangesToOriginalFolder)
            {
                // Copies from the game path, which leads into the RAM disk, back into the renamed
                // "FolderPath_" folder, adding 0.6 × each progress value. If the copy fails, the
                // method returns before saving or unmounting, so the disk stays mounted.
                if (!Helper.CopyFolder(p => SubProgress(p, 0.6), args.Game.FolderPath, args.Game.FolderPath + "_", true))
                {
                    Log.Error(LogModules.RamDisk, "CopyFolder failed");
                    _progress = 0;
                    return new DefaultResponse
                    {
                        Response = EResponse.Fail
                    };
                }
            }
            else
            {
                // Jumps progress to where the copy would have ended.
                Progress(70);
            }

            if (args.SaveChangesToImage)
            {
                // Writes the mounted disk back to the image file, then records the image path and
                // availability on the game and in the game service.
                if (ImageHelper.SaveDiskImage(deviceNumber, mountPoint, realImageName))
                {
                    var imageName = ImageHelper.GetImageName(args.Game);
                    args.Game.PathRamDisk = imageName;
                    args.Game.RamDiskAvailable = true;

                    GameService.SetRamDisk(new GameSetRamDiskArgs
                    {
                        Id = args.Game.Id,
                        PathRamDisk = imageName,
                        RamDiskAvailable = true
                    });
                }
                else
                {
                    Log.Error(LogModules.RamDisk, "could not save ram disk image file: " + realImageName);
                    defaultResponse.Response = EResponse.Fail;
                    // A failed save deletes the image file. It also sets DeleteImageFile so the
                    // unmount step sees the image as discarded, while the method still returns
                    // Fail.
                    DeleteImageFile(new Contracts.RamDiskArgs.SelectedGameArgs { Game = args.Game });
                    args.DeleteImageFile = true;
                }
            }
            else if (args.DeleteImageFile)
            {
                DeleteImageFile(new Contracts.RamDiskArgs.SelectedGameArgs { Game = args.Game });
            }

            Progress(90);

            // Unmounts only after the copies and image save have finished, because those read from
            // the mounted disk.
            unmountRamDisk(args);

            Helper.RestoreLowDiskSpaceCheck();

            Progress(100);
            _progress = 0;

            var currentBoostState = _container.Resolve<IBoostStateService>().GetBoostState().BoostState;
            // The boostable state is not changed while the global boost state is Restored.
            if (currentBoostState != BoostState.Restored)
            {
                _state.CurrentState = BoostableState.State.Inactive;
            }

            return defaultResponse;
        }

        /// <summary>
        /// Unmounts and removes the game's device. If that throws and the device is still listed,
        /// it is force-removed up to twice, checking the list after each try. The original folder
        /// name is restored in every case.
        /// </summary>
        private void unmountRamDisk(Contracts.RamDiskArgs.RemoveRamDiskArgs args)
        {
            int deviceNumber;
            string mountPoint = Helper.FindMountedMountPoint(args.Game, out deviceNumber);
            string realImageName = Helper.GetFriendlyName(args.Game.Name);

            //delete ramdisk
            try
            {
                Log.Info(LogModules.RamDisk, "Removing ram disk(" + deviceNumber + ")...");
                ImDiskAPI.RemoveMountPoint(mountPoint);
                ImDiskAPI.RemoveDevice((uint)deviceNumber);

                // Device removed: settings are updated and the image helper refreshes the game
                // database before the boosted game is cleared.
                Helper.SaveSettings(null, false, null);

                _image.RefreshDbAfterRemoving(args, realImageName);
                optimizedGame = null;
            }
            catch (Exception) //try again to unmount the ram disk.
            {
                Log.Warning(LogModules.RamDisk, "Removing ram disk(" + deviceNumber + ") failed");

                var deviceList = ImDiskAPI.GetDeviceList();
                if (deviceList.Contains(deviceNumber))
                {
                    Log.Info(LogModules.RamDisk, "Forcefully removing ram disk(" + deviceNumber + ")...");
                    ImDiskAPI.ForceRemoveDevice((uint)deviceNumber);

                    deviceList = ImDiskAPI.GetDeviceList();
                    if (deviceList.Contains(deviceNumber))
                    {
                        Log.Warning(LogModules.RamDisk, "Could not remove ram disk(" + deviceNumber + "), retrying...");
                        ImDiskAPI.ForceRemoveDevice((uint)deviceNumber);

                        deviceList = ImDiskAPI.GetDeviceList();
                        if (deviceList.Contains(deviceNumber))
                        {
                            Log.Error(LogModules.RamDisk, "Could not remove ram disk(" + deviceNumber + ")");
                        }
                    }

                    Helper.SaveSettings(null, false, null);

                    _image.RefreshDbAfterRemoving(args, realImageName);
                    optimizedGame = null;
                }
            }
            Helper.RestoreOriginalFolderName(args.Game.FolderPath);
        }

        /// <summary>
        /// Looks up the ImDisk system driver through WMI. If it is missing, the installer runs, or
        /// the method waits up to 100 × 100 ms for an installation already in progress. Then both
        /// ImDisk services must be running.
        /// </summary>
        private bool LoadDriver()
        {
            SelectQuery query = new SelectQuery("Win32_SystemDriver");
            query.Condition = "Name = 'ImDisk'";

            ManagementObjectCollection managementObjectCollection = null;
            try
            {
                var searcher = new ManagementObjectSearcher(query);
                // A WMI failure is only logged; the null collection then takes the installation
                // path below.
                managementObjectCollection = searcher.Get();
            }
            catch (Exception e)
            {
                Log.Error(LogModules.RamDisk, string.Format("Error loading ramdisk driver: {0}", e.Message));
            }

            if (managementObjectCollection == null || managementObjectCollection.Count == 0)
            {
                if (!_driverInstalling)
                {
                    if (_driverInstallationFinished)
                    {
                        Log.Error(LogModules.RamDisk, "Ram disk driver is not installed");
                    }
                    _driverInstalling = true;
                    ImDiskDriverInstaller.VerifyInstallation();
                    _driverInstallationFinished = true;
                    _driverInstalling = false;
                }
                else
                {
                    for (int i = 0; _driverInstalling && i < 100; i++)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }

            if (!CheckService("imdsksvc"))
            {
                return false;
            }
            if (!CheckService("imdisk"))
            {
                return false;
            }

            // With no recorded game or no devices, all devices are removed and the folder is
            // restored, clearing leftovers from an earlier run.
            if (SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.BoostState, Key = "GameNameOptimizedByRamDisk", Default = "" }).Value == "" || ImDiskAPI.GetDeviceList().Count == 0)
            {
                unloadAllRamDisks();
            }

            _isLoaded = true;
            return true;
        }

        /// <summary>
        /// Force-removes every ImDisk device without saving anything. It resets the
        /// OptimizedByRamDisk setting and restores the folder recorded under
        /// PathOptimizedByRamDisk.
        /// </summary>
        private void unloadAllRamDisks()
        {
            Log.Info(LogModules.RamDisk, "unloadAllRamDisks");

            foreach (int deviceNumber in ImDiskAPI.GetDeviceList())
            {
                Log.Info(LogModules.RamDisk, "ForceRemoveDevice " + deviceNumber);
                ImDiskAPI.ForceRemoveDevice((uint)deviceNumber);
            }
            SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.BoostState, Key = "OptimizedByRamDisk", Value = DefaultValue.No });

            Helper.RestoreOriginalFolderName(this.SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.BoostState, Key = "PathOptimizedByRamDisk", Default = "" }).Value);
            optimizedGame = null;
        }

        /// <summary>
        /// Starts the service with "net start" in a hidden shell and waits without a time limit. It
        /// then checks the service again and returns false if it is still not running.
        /// </summary>
        private bool CheckService(string serviceName)
        {
            if (!ServiceHandler.ServiceIsRunning(serviceName))
            {
                Log.Info(LogModules.RamDisk, "starting " + serviceName + "...");

                string userArgs = "net start " + serviceName;
                ProcessStartInfo psi = new ProcessStartInfo("cmd.exe", "/c " + userArgs);
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.RedirectStandardError = true;
                psi.RedirectStandardOutput = true;
                psi.Verb = "runas";

                Process proc = Process.Start(psi);
                proc.WaitForExit();
                proc.Close();

                if (!ServiceHandler.ServiceIsRunning(serviceName))
                {
                    Log.Error(LogModules.RamDisk, "Could not start " + serviceName);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the changes of the game settings to its ram disk image file, without removing it from the ram disk.
        /// </summary>
        /// <param name="args">GameSetting with the changes that will be saved.</param>
        public DefaultResponse SaveDiskImage(Contracts.RamDiskArgs.SelectedGameArgs args)
        {
            // A missing game returns AccessDenied and marks the save as failed in _state.
            if (args.Game == null)
            {
                _state.ErrorOccured = true;
                _state.CurrentState = BoostableState.State.Inactive;
                _state.LastError = "BoostError" + BoostError.couldNotSaveImg;
                _state.IsActivated = false;
                return new DefaultResponse
                {
                    Response = EResponse.AccessDenied
                };
            }

            // Mirrors the RAM disk contents into the renamed "FolderPath_" folder first. Its
            // result is ignored, so the image save continues either way.
            Helper.CopyFolder(p => SubProgress(p, 0.2), args.Game.FolderPath, args.Game.FolderPath + "_", true);

            int deviceNumber;
            string mountPoint = Helper.FindMountedMountPoint(args.Game, out deviceNumber);

            if (string.IsNullOrWhiteSpace(mountPoint))
            {
                _state.ErrorOccured = true;
                _state.CurrentState = BoostableState.State.Inactive;
                _state.LastError = "BoostError" + BoostError.couldNotSaveImg;
                _state.IsActivated = false;
                Log.Error(LogModules.RamDisk, "Could not find ram disk for: " + args.Game.Name);
                return new DefaultResponse()
                {
                    Response = EResponse.Fail
                };
            }
            string realImageName = Helper.GetFriendlyName(args.Game.Name);

            // Keeps the disk mounted while writing it to the image, then records the image path on
            // the game and in the game service.
            if (ImageHelper.SaveDiskImage(deviceNumber, mountPoint, realImageName))
            {
                var imageName = ImageHelper.GetImageName(args.Game);
                args.Game.PathRamDisk = imageName;
                args.Game.RamDiskAvailable = true;

                GameService.SetRamDisk(new GameSetRamDiskArgs
                {
                    Id = args.Game.Id,
                    PathRamDisk = imageName,
                    RamDiskAvailable = true
                });

                _state.CurrentState = BoostableState.State.Inactive;
                return new DefaultResponse()
                {
                    Response = EResponse.Ok
                };
            }

            _state.ErrorOccured = true;
            _state.CurrentState = BoostableState.State.Inactive;
            _state.LastError = "BoostError" + BoostError.couldNotSaveImg;
            _state.IsActivated = false;
            return new DefaultResponse()
            {
                Response = EResponse.Fail
            };
        }

        /// <summary>
        /// Adds subProgress × fraction to the current progress. Example: progress 20, p = 10,
        /// fraction 0.8 gives 28.
        /// </summary>
        private void SubProgress(double subProgress, double fractionOfTotalProgress)
        {
            Progress(_progress + subProgress * fractionOfTotalProgress);
        }

        private void Progress(double progress, bool IsCreatingNewImage = false)
        {
            // Example: moving from 10.2 to 10.7 only stores the new value; moving to 11.0 raises
            // ProgressChanged with 11.
            if ((int)_progress == (int)progress)
            {
                _progress = progress;
                return;
            }
            _progress = progress;

            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs((int)progress, IsCreatingNewImage));
            }
        }

        /// <summary>
        /// Returns current globalBoostState for RAM Disk.
        /// </summary>
        public BoostStateResponse GetBoostState()
        {
            // After a restart with a recorded boost, the driver has not been loaded yet. If
            // loading fails, the renamed folder of the recorded game is restored and Stopped is
            // returned.
            if (!_isLoaded && SettingsService.IsSettingSet(SettingsSections.BoostState, "OptimizedByRamDisk", "0"))
            {
                if (!LoadDriver())
                {
                    var boostedGameName = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.BoostState, Key = "GameNameOptimizedByRamDisk", Default = "" }).Value;
                    string friendlyBoostedGameName = Helper.GetFriendlyName(boostedGameName);
                    // Names are compared by their friendly form on both sides, so the stored name
                    // matches even if it differs in characters that friendly naming removes.
                    Contracts.Game boostedGame = GameService.GetGames(false, false).Games.Find(ga => Helper.GetFriendlyName(ga.Name) == friendlyBoostedGameName);
                    if (boostedGame != null)
                    {
                        Helper.RestoreOriginalFolderName(boostedGame.FolderPath);
                    }
                    else
                    {
                        Log.Error(LogModules.RamDisk, "could not restore original folder structure");
                    }
                    return new BoostStateResponse
                    {
                        BoostedGameName = "",
                        BoostState = BoostState.Stopped
                    };
                }

                List<int> devices = new List<int>();
                try
                {
                    devices = ImDiskAPI.GetDeviceList();
                }
                catch (Exception e)
                {
                    Log.Error(LogModules.RamDisk, string.Format("Could not get ImDisk devices: {0}", e.Message));
                }
                // The boost was recorded but no disk exists any longer, so the setting is reset
                // and Stopped is reported.
                if (devices == null || devices.Count == 0)
                {
                    SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.BoostState, Key = "OptimizedByRamDisk", Value = DefaultValue.No });
                    optimizedGame = null;
                    return new BoostStateResponse
                    {
                        BoostedGameName = "",
                        BoostState = BoostState.Stopped
                    };
                }
            }

            Contracts.Game game = null;
            var gameName = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.BoostState, Key = "GameNameOptimizedByRamDisk", Default = "" }).Value;
            if (gameName != "")
            {
                var gameListResponse = GameService.GetGames(false, false);

                if (gameListResponse.Games != null)
                {
                    string friendlyGameName = Helper.GetFriendlyName(gameName);
                    game = gameListResponse.Games.Find(ga => Helper.GetFriendlyName(ga.Name) == friendlyGameName);
                }
            }
            bool ramdiskInstalled = false;
            // Loads the driver if needed; only with a loaded driver is the device list read, so a
            // failed load counts as no RAM disk.
            if (!_isLoaded)
            {
                LoadDriver();
            }
            if (_isLoaded)
            {
                var deviceList = ImDiskAPI.GetDeviceList();
                if (deviceList != null && deviceList.Count != 0)
                {
                    ramdiskInstalled = true;
                }
            }

            BoostState boostState;
            // Reports Boosted only when the recorded setting and at least one ImDisk device agree.
            // Otherwise the boost settings are cleared and Stopped is reported.
            if (SettingsService.IsSettingSet(SettingsSections.BoostState, "OptimizedByRamDisk", "0")
                && ramdiskInstalled)
            {
                boostState = BoostState.Boosted;
            }
            else
            {
                Helper.SaveSettings("", false, "");
                optimizedGame = null;
                game = null;
                boostState = BoostState.Stopped;
            }

            return new BoostStateResponse
            {
                BoostedGameName = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.BoostState, Key = "GameNameOptimizedByRamDisk", Default = "" }).Value,
                BoostedGame = game,
                BoostState = boostState
            };
        }
        /// <summary>
        /// Creates a file containing commands to rebuild the old file structure and replace the symlinks with the original folders.
        /// The script will be executed on computer shutdown and will be delete itself afterwards.
        /// </summary>
        /// <returns></returns>
        public DefaultResponse CreateRestoreScriptRamDisk(Contracts.RamDiskArgs.RemoveRamDiskArgs args)
        {
            Log.Info(LogModules.RamDisk, "creating restore script for existing ram disk...");

            // The script only moves folders back, so it cannot write any content back; requests to
            // save are refused with AccessDenied.
            if (args.SaveChangesToImage || args.SaveChangesToOriginalFolder)
            {
                Log.Error(LogModules.RamDisk, "ram disk content cannot be saved using the restore script");
                return new DefaultResponse()
                {
                    Response = EResponse.AccessDenied
                };
            }

            if (args.Game == null)
            {
                args.Game = _optimizedGame;
                if (args.Game == null)
                {
                    Log.Error(LogModules.RamDisk, "ram disk restore script cannot be created without a game object");
                    return new DefaultResponse()
                    {
                        Response = EResponse.AccessDenied
                    };
                }
            }
            // Paths with invalid path characters are refused before they are written into a batch
            // file.
            if (args.Game.FolderPath != null && args.Game.FolderPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                Log.Error(LogModules.RamDisk, "ram disk restore script cannot be created for an invalid game folder path");
                return new DefaultResponse()
                {
                    Response = EResponse.AccessDenied
                };
            }
            // The script removes the game path and moves "FolderPath_" back in its place, but only
            // if the renamed folder exists. It also deletes a NOTRESTORABLE key under both the
            // native and WOW6432Node software hives when present.
            string folderPath = EscapeBatchPath(args.Game.FolderPath);
            StringBuilder script = new StringBuilder();
            script.AppendLine(string.Format("IF EXIST \"{0}\" (", folderPath + "_"));
            script.AppendLine(string.Format("rmdir \"{0}\"", folderPath));
            script.AppendLine(string.Format("move \"{0}\" \"{1}\" )", folderPath + "_", folderPath));

            // HKLM\SOFTWARE not managed by GB
            script.AppendLine("REG QUERY \"HKLM\\SOFTWARE\\Dalrotia\\GameBooster\\Boost\\NOTRESTORABLE\"");
            script.AppendLine("IF %errorlevel%==0 (");
            script.AppendLine("REG DELETE \"HKLM\\SOFTWARE\\Dalrotia\\GameBooster\\Boost\\NOTRESTORABLE\" /f )");

            // HKLM\SOFTWARE\wow6432node not managed by GB
            script.AppendLine("REG QUERY \"HKLM\\SOFTWARE\\WOW6432Node\\Dalrotia\\GameBooster\\Boost\\NOTRESTORABLE\"");
            script.AppendLine("IF %errorlevel%==0 (");
            script.AppendLine("REG DELETE \"HKLM\\SOFTWARE\\WOW6432Node\\Dalrotia\\GameBooster\\Boost\\NOTRESTORABLE\" /f )");

            script.AppendLine("nul & del \"%~f0\"");

            try
            {
                if (File.Exists(restoreScriptName))
                {
                    File.Delete(restoreScriptName);
                }
                // A failed write is only logged; the task below is still registered and returns
                // Success.
                File.WriteAllText(restoreScriptName, script.ToString());
            }
            catch (Exception e)
            {
                Log.Error(LogModules.RamDisk, string.Format("Error creating restore script for ram disk: {0}", e.Message));
            }

            using (TaskService taskService = new TaskService())
            {
                TaskDefinition td = taskService.NewTask();

                td.Principal.RunLevel = TaskRunLevel.Highest;
                // The task runs the script with highest privileges on System log event 1074 from
                // User32. S4U logon lets it run without a stored password. Registering again under
                // the same path replaces the earlier task.
                td.Triggers.Add(new EventTrigger("System", "User32", 1074));
                td.Actions.Add(new ExecAction(new FileInfo(restoreScriptName).FullName, null, null));
                td.Principal.LogonType = TaskLogonType.S4U;
                taskService.RootFolder.RegisterTaskDefinition("Dalrotia\\Game Booster\\Restore On Shutdown", td);
            }

            if (args.DeleteImageFile)
            {
                DeleteImageFile(new Contracts.RamDiskArgs.SelectedGameArgs { Game = args.Game });
            }

            Log.Info(LogModules.RamDisk, "successfully created restore script for ram disk");

            return new DefaultResponse()
            {
                Response = EResponse.Success
            };
        }

        private static string EscapeBatchPath(string path)
        {
            // Doubles percent signs so cmd does not expand parts of the folder path as variables;
            // null is passed through.
            return path == null ? path : path.Replace("%", "%%");
        }

        /// <summary>
        /// Checks to see if there is enough disk space available to create the RAM disk, taking the additional extra RAM disk size into account 
        /// </summary>
        /// <param name="args"></param>
        public DefaultResponse HasEnoughDiskSpace(Contracts.RamDiskArgs.CreateRamDiskArgs args)
        {
            return Helper.HasEnoughDiskSpace(args, GameService);
        }

        /// <summary>
        /// Checks to see if a certain hardcoded game should not be optimized.
        /// This also used to ignore games which are never going to benefit from this because of their small size(such as Minecraft).
        /// </summary>
        /// <param name="args"></param>
        public DefaultResponse IsNotHardcodeExcluded(Contracts.RamDiskArgs.CreateRamDiskArgs args)
        {
            // List.Contains compares strings exactly, so case or spacing differences are not
            // excluded.
            bool excluded = _hardcodedExclusionList.Contains(args.Game.Name);
            Log.Info(LogModules.Games, args.Game.Name + " excluded: " + excluded);
            return new DefaultResponse()
            {
                Response = excluded ? EResponse.AccessDenied : EResponse.Success
            };
        }

        /// <summary>
        /// Free space is limited by both disk and RAM. Disk space is free space minus the required
        /// game size (including additional RAM) plus any existing image; RAM is total physical
        /// memory minus that size. The smaller one, floored at 0 and converted to MB, is returned.
        /// </summary>
        public ExtraRamDiskSpaceResponse GetMaxAvailableRamDiskExtraSpaceInMB(Contracts.RamDiskArgs.SelectedGameArgs args)
        {
            long gameSize = Helper.GetRequiredSpace(args.Game, GameService, false);
            gameSize += Helper.GetAdditionalRamSizeNeeded(args);

            ComputerInfo ci = new ComputerInfo();
            long totalRam = (long)ci.TotalPhysicalMemory;

            long availableDiskSpaceAfterOptimization = Math.Max(0, Helper.GetAvailableFreeDiskSpace() - gameSize + ImageHelper.GetImageSize(args.Game));
            long availableRamSpaceAfterOptimization = Math.Max(0L, totalRam - gameSize);

            // Example: need 5,000,000,000 bytes, 20,000,000,000 free on disk, no image,
            // 16,000,000,000 of RAM. That gives min(15,000,000,000, 11,000,000,000) / 1,048,576 =
            // 10490 MB.
            long availableSpaceAfterOptimization = Math.Min(availableDiskSpaceAfterOptimization, availableRamSpaceAfterOptimization)/1048576L;

            return new ExtraRamDiskSpaceResponse()
            {
                ExtraRamDiskSpace = availableSpaceAfterOptimization,
                Response = EResponse.Success
            };
        }
        public BoostableState GetBoostable()
        {
            // Returns the live shared state object, so callers see later changes made by this
            // service.
            return _state;
        }
    }
}
