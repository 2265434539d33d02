// The RAM-disk helpers RamDiskService and ImageHelper call (Helper, ServiceHandler; not in the first commit),
// written from their callers. The game folder is renamed to "<folder>_" and the RAM disk is mounted at the folder's
// own path; the BoostState section keeps what is optimized so that a restore (or the shutdown script) can undo it.
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;
using static Dalrotia.GameBooster.Core.Contracts.RamDiskArgs;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    internal static class Helper
    {
        private const string ExplorerPolicies = @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";

        public static ISettingsService SettingsService { get; set; }

        /// <summary>The game's name as a file name: letters and digits only (image files are named after it).</summary>
        public static string GetFriendlyName(string name) => new string((name ?? "").Where(char.IsLetterOrDigit).ToArray());

        /// <summary>The bytes the game's folder takes (its size as the game service measures it).</summary>
        public static long GetRequiredSpace(Game game, IGameService gameService, bool forceUpdate) => gameService.UpdateGameSize(game, forceUpdate);

        public static long GetAdditionalRamSizeNeeded(SelectedGameArgs args) => args.Game.ExtraRamDiskSpace;

        /// <summary>Free bytes on the drive that holds the disk images.</summary>
        public static long GetAvailableFreeDiskSpace() => new DriveInfo(Path.GetPathRoot(Path.GetFullPath(ImageHelper.GetImageLocation()))).AvailableFreeSpace;

        /// <summary>Success when the free physical memory holds the game and its extra space.</summary>
        public static DefaultResponse CanCreateRamDisk(CreateRamDiskArgs args, IGameService gameService)
        {
            var needed = GetRequiredSpace(args.Game, gameService, false) + args.Game.ExtraRamDiskSpace;
            return new DefaultResponse { Response = (long)new ComputerInfo().AvailablePhysicalMemory > needed ? EResponse.Success : EResponse.Fail };
        }

        /// <summary>Success when the image drive can take the game's disk image.</summary>
        public static DefaultResponse HasEnoughDiskSpace(CreateRamDiskArgs args, IGameService gameService)
        {
            var needed = GetRequiredSpace(args.Game, gameService, false) + args.Game.ExtraRamDiskSpace - ImageHelper.GetImageSize(args.Game);
            return new DefaultResponse { Response = GetAvailableFreeDiskSpace() > needed ? EResponse.Success : EResponse.Fail };
        }

        /// <summary>The game folder, where the RAM disk is mounted; with moveGameFolder the folder's files first move to "folder_".</summary>
        public static string GetRamDiskMountPoint(Game game, bool moveGameFolder)
        {
            var folder = game.FolderPath.TrimEnd('\\', '/');
            if (moveGameFolder && !Directory.Exists(folder + "_"))
            {
                Directory.Move(folder, folder + "_");
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        /// <summary>The mount point of the game's RAM disk and its device (one RAM disk at a time).</summary>
        public static string FindMountedMountPoint(Game game, out int deviceNumber)
        {
            deviceNumber = LTR.IO.ImDisk.ImDiskAPI.GetDeviceList().FirstOrDefault();
            return game.FolderPath.TrimEnd('\\', '/');
        }

        /// <summary>Puts "folder_" back in place of the (emptied) mount point.</summary>
        public static void RestoreOriginalFolderName(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return;
            folder = folder.TrimEnd('\\', '/');
            if (!Directory.Exists(folder + "_"))
                return;
            try
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, false);
                Directory.Move(folder + "_", folder);
            }
            catch (Exception e)
            {
                Log.Error(LogModules.RamDisk, "Could not restore " + folder + ": " + e.Message);
            }
        }

        /// <summary>Copies the files of source into target; progress goes from 0 to 100.</summary>
        public static bool CopyFolder(Action<double> progress, string source, string target, bool overwrite)
        {
            try
            {
                var files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
                for (int i = 0; i < files.Length; i++)
                {
                    var to = Path.Combine(target, files[i].Substring(source.Length).TrimStart('\\', '/'));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    if (overwrite || !File.Exists(to))
                        File.Copy(files[i], to, true);
                    progress((i + 1) * 100.0 / files.Length);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModules.RamDisk, "Could not copy " + source + " to " + target + ": " + e.Message);
                return false;
            }
        }

        /// <summary>Records the optimized game folder, whether a RAM disk is in use and the game's name; null leaves a value as it is.</summary>
        public static void SaveSettings(string path, bool optimized, string gameName)
        {
            if (path != null)
                Set("PathOptimizedByRamDisk", path);
            Set("OptimizedByRamDisk", optimized ? DefaultValue.Yes : DefaultValue.No);
            if (gameName != null)
                Set("GameNameOptimizedByRamDisk", gameName);
        }

        /// <summary>Windows warns about low disk space on the full RAM disk: the warning is off while a game runs from it.</summary>
        public static void DisableLowDiskSpaceCheck()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(ExplorerPolicies))
            {
                Set("LowDiskSpaceCheck", Convert.ToString(key.GetValue("NoLowDiskSpaceChecks", Defaults.LowDiskSpaceCheck)));
                key.SetValue("NoLowDiskSpaceChecks", 1, RegistryValueKind.DWord);
            }
        }

        public static void RestoreLowDiskSpaceCheck()
        {
            var saved = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.BoostState, Key = "LowDiskSpaceCheck", Default = Defaults.LowDiskSpaceCheck }).Value;
            using (var key = Registry.CurrentUser.CreateSubKey(ExplorerPolicies))
                key.SetValue("NoLowDiskSpaceChecks", int.Parse(saved), RegistryValueKind.DWord);
        }

        private static void Set(string key, string value) =>
            SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.BoostState, Key = key, Value = value });
    }

    internal static class ServiceHandler
    {
        public static bool ServiceIsRunning(string serviceName)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                    return service.Status == ServiceControllerStatus.Running;
            }
            catch (Exception e) // not installed, or no service manager here
            {
                Log.Error(LogModules.RamDisk, serviceName + ": " + e.Message);
                return false;
            }
        }
    }
}
