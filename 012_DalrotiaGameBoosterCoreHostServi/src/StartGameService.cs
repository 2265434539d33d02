/*
 * Starts a game in the way its StartMode requires and can then watch for the game to end so
 * BoostService.Restore runs afterwards. StartGame sets LastPlayed and passes the game to one
 * per-mode starter. A starter that gets the game's Process blocks until that process and its child
 * processes exit. Otherwise a background task calls CheckForRunningGame, which polls
 * GetGameProcess for a process whose name or window title matches the game name. All watchers
 * share one CancellationTokenSource field that StartGame and CancelRunningGameCheck cancel.
 * RestoreGame skips the restore within 90 seconds of LastPlayed unless it is called for an error.
 */
using Dalrotia.GameBooster.Core.BackendInterfaces;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.Practices.Unity;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    /// <summary>
    /// Resolved through Unity. Container, GameService and BoostStateService are injected;
    /// BoostService has no [Dependency] attribute and is resolved on the first StartGame call.
    /// </summary>
    public class StartGameService : IStartGameService
    {
        /// <summary>
        /// Cancels the current watch for the game process. StartGame and CancelRunningGameCheck
        /// cancel it, and each path that starts a watch puts a new source here, so only the latest
        /// source can be cancelled through this field.
        /// </summary>
        private CancellationTokenSource _cancelTokenCheckRunningGame;

        /// <summary>
        ///     Gets or sets the container.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        ///     Gets or sets the game service.
        /// </summary>
        [Dependency]
        public IGameService GameService { get; set; }

        /// <summary>
        ///     Gets or sets the boost state service.
        /// </summary>
        [Dependency]
        public IBoostStateService BoostStateService { get; set; }

        /// <summary>
        /// Gets or sets the boost service.
        /// </summary>
        public IBoostService BoostService { get; set; }

        /// <summary>
        ///     Starts the game.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="restoreAutomatically">if set to <c>true</c> [restore automatically].</param>
        /// <returns>response of the method call. If success = true else false.</returns>
        public DefaultResponse StartGame(Game game, bool restoreAutomatically = true)
        {
            // BoostService is not injected, so it is resolved here on first use. RestoreGame and
            // StartBigFishGame need it to be non-null before they can restore.
            if (BoostService == null)
            {
                BoostService = Container.Resolve<IBoostService>();
            }

            // Stops any watch left from an earlier start. A cancelled GetGameProcess loop returns
            // null, so that watch's CheckForRunningGame returns true.
            if ((_cancelTokenCheckRunningGame != null) && !_cancelTokenCheckRunningGame.IsCancellationRequested)
            {
                _cancelTokenCheckRunningGame.Cancel();
            }

            var response = new DefaultResponse { Response = EResponse.Success };

            // LastPlayed must be set before any launch. GetGameProcess ignores processes that
            // started before it, and RestoreGame measures the 90-second rule from it.
            game.LastPlayed = DateTime.Now;
            GameService.SetLastPlayed(game);

            switch (game.StartMode)
            {
                // Other mode launches nothing. It only starts the background watch, which assumes
                // the game is started outside this service.
                case Game.StartModes.Other:
                    if (restoreAutomatically)
                    {
                        _cancelTokenCheckRunningGame = new CancellationTokenSource();
                        // The lambda reads _cancelTokenCheckRunningGame when it runs, so it uses
                        // whichever source the field holds at that moment. It scans for up to
                        // 60000 ms, in steps of 500 ms.
                        TaskFactory.Start(
                            "checkForGame",
                            () =>
                            {
                                if (CheckForRunningGame(game, 60000, _cancelTokenCheckRunningGame.Token))
                                {
                                    RestoreGame(game);
                                }
                            });
                    }

                    break;
                case Game.StartModes.Url:
                    if (!StartUri(game, restoreAutomatically))
                    {
                        response.Response = EResponse.Failure;
                    }

                    break;
                case Game.StartModes.Standalone:
                    if (!StartLocalGame(game, restoreAutomatically))
                    {
                        response.Response = EResponse.Failure;
                    }

                    break;
                case Game.StartModes.Steam:
                    // Steam mode passes a 30000 ms timeout. It is used only when the path ends in
                    // .exe or .lnk and the game is started locally, where it limits the follow-up
                    // scan after the first process exits.
                    if (!StartLauncherGame(game, restoreAutomatically, 30000))
                    {
                        response.Response = EResponse.Failure;
                    }

                    break;
                // Dynamic and Origin share the launcher path with the default timeout of 1 ms. In
                // StartLocalGame that gives one 500 ms scan for a restarted game.
                case Game.StartModes.Dynamic:
                case Game.StartModes.Origin:
                    if (!StartLauncherGame(game, restoreAutomatically))
                    {
                        response.Response = EResponse.Failure;
                    }

                    break;
                case Game.StartModes.Uplay:
                    if (!StartUplayGame(game, restoreAutomatically))
                    {
                        response.Response = EResponse.Failure;
                    }

                    break;
                case Game.StartModes.BigFish:
                    if (!StartBigFishGame(game, restoreAutomatically))
                    {
                        response.Response = EResponse.Failure;
                    }

                    break;
                // Any StartModes value without its own case is reported as a failure, and nothing
                // is started.
                default:
                    response.Response = EResponse.Failure;
                    break;
            }

            // Each starter logs its own failure. This adds a general error for any failed start,
            // and the response is returned either way.
            if (response.Response != EResponse.Success)
            {
                Log.Error(LogModule.GameBoosterCore, @"starting and getting process of game failed");
            }

            return response;
        }

        /// <summary>
        /// Starts the URI.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="restoreAutomatically">if set to <c>true</c> [restore automatically].</param>
        /// <returns>true if successful else false</returns>
        private bool StartUri(Game game, bool restoreAutomatically)
        {
            try
            {
                // With UseShellExecute set, ExecutablePath can be a URI or a file with an
                // association. The shell picks the handler, and no game process is kept.
                var p = new Process { StartInfo = { FileName = game.ExecutablePath, UseShellExecute = true } };
                p.Start();
            }
            catch (Exception)
            {
                Log.Error(LogModule.GameBoosterCore, string.Format("Could not start game {0} with uri: {1}", game.Name, game.ExecutablePath));

                if (restoreAutomatically)
                {
                    // error is true, so RestoreGame skips the 90-second check and restores at
                    // once.
                    RestoreGame(game, true);
                }

                return false;
            }

            // The shell does not give back the game process. The game is found by scanning names
            // and titles for up to 60 seconds.
            if (restoreAutomatically)
            {
                // Start checking for process start.
                _cancelTokenCheckRunningGame = new CancellationTokenSource();
                TaskFactory.Start("checkForGame", () =>
                {
                    if (CheckForRunningGame(game, 60000, _cancelTokenCheckRunningGame.Token))
                    {
                        RestoreGame(game);
                    }
                });
            }

            return true;
        }

        /// <summary>
        ///     Starts the game using UPLAY launcher id.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="restoreAutomatically">if set to <c>true</c> [restore automatically].</param>
        /// <returns>true if successful else false</returns>
        private bool StartUplayGame(Game game, bool restoreAutomatically)
        {
            // Starting at -1 means that an exception from the URI attempt also leads to the second
            // attempt below.
            int exitCode = -1;

            try
            {
                var p = new Process();

                // Use the Shell (if it is available).
                p.StartInfo.FileName = "uplay://launch/" + game.LauncherId;
                p.StartInfo.UseShellExecute = true;

                p.Start();
                // Waits at most one second. A process still running then is counted as a success,
                // and a process that has exited counts only with exit code 0.
                p.WaitForExit(1000); // ms

                if (p.HasExited == false)
                {
                    // Process is running and did not exit
                    exitCode = 0;
                }
                else
                {
                    exitCode = p.ExitCode;
                }
            }
            catch (Exception)
            {
                Log.Warning(LogModule.GameBoosterCore, "Could not start Uplay game, trying alternative methode...");
            }

            // Second attempt: runs the launcher executable directly and passes the same launch URI
            // as its argument.
            if (exitCode != 0)
            {
                try
                {
                    var p = new Process();

                    // Looks under the x86 Program Files folder first, then under Program Files. If
                    // neither has the file, FileName stays empty.
                    if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Ubisoft\\Ubisoft Game Launcher\\Uplay.exe"))
                    {
                        p.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) +
                                               "\\Ubisoft\\Ubisoft Game Launcher\\Uplay.exe";
                    }
                    else if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Ubisoft\\Ubisoft Game Launcher\\Uplay.exe"))
                    {
                        p.StartInfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) +
                                               "\\Ubisoft\\Ubisoft Game Launcher\\Uplay.exe";
                    }

                    if (string.IsNullOrEmpty(p.StartInfo.FileName))
                    {
                        // Returns false here without calling RestoreGame, unlike the exception
                        // path below.
                        return false;
                    }

                    p.StartInfo.Arguments = "uplay://launch/" + game.LauncherId;
                    // UseShellExecute is false here because FileName is a real executable path and
                    // not a URI.
                    p.StartInfo.UseShellExecute = false;
                    p.Start();
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.GameBoosterCore, string.Format("could not start uplay game: {0}", e.Message));

                    if (restoreAutomatically)
                    {
                        RestoreGame(game, true);
                    }

                    return false;
                }
            }

            // Both successful attempts end here. The game process is then found only by scanning,
            // as in StartUri.
            if (restoreAutomatically)
            {
                _cancelTokenCheckRunningGame = new CancellationTokenSource();

                TaskFactory.Start("checkForGame", () =>
                {
                    if (CheckForRunningGame(game, 60000, _cancelTokenCheckRunningGame.Token))
                    {
                        RestoreGame(game);
                    }
                });
            }

            return true;
        }

        /// <summary>
        ///     Starts the launcher game.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="restoreAutomatically">if set to <c>true</c> [restore automatically].</param>
        /// <param name="timeout">The time to wait for the game to start.</param>
        /// <returns>true if started successfully else false</returns>
        private bool StartLauncherGame(Game game, bool restoreAutomatically, int timeout = 1)
        {
            // A path ending in .exe or .lnk is started as a local game with the given timeout. The
            // check is case-sensitive, so a path ending in .EXE takes the launcher route below.
            if (game.ExecutablePath.EndsWith(".exe") || game.ExecutablePath.EndsWith(".lnk"))
            {
                if (!StartLocalGame(game, restoreAutomatically, timeout))
                {
                    Log.Error(LogModule.GameBoosterCore, "starting and getting process of game failed");
                    return false;
                }

                return true;
            }

            var p = new Process();

            try
            {
                // GetSteamPath reads the install folder through the registry backend resolved from
                // the container. A null result ends the start, with a restore if one was asked
                // for.
                string steamPath = SystemPaths.GetSteamPath(Container.Resolve<IRegistryBackend>());

                if (steamPath == null)
                {
                    if (restoreAutomatically)
                    {
                        RestoreGame(game, true);
                    }

                    return false;
                }

                if (!File.Exists(Path.Combine(steamPath, "Steam.exe")))
                {
                    Log.Error(LogModule.GameBoosterCore, "Can not find steam executable: " + steamPath);

                    if (restoreAutomatically)
                    {
                        RestoreGame(game, true);
                    }

                    return false;
                }

                p.StartInfo.FileName = Path.Combine(steamPath, "Steam.exe");
                // The launcher is asked to start the app with LauncherId. The Process started is
                // the launcher, not the game, so the game is found by the scan below.
                p.StartInfo.Arguments = "-applaunch " + game.LauncherId;
                p.Start();
            }
            catch (Exception e)
            {
                Log.Error(LogModule.GameBoosterCore, string.Format("could not start steam game: {0}", e.Message));

                if (restoreAutomatically)
                {
                    RestoreGame(game, true);
                }

                return false;
            }

            if (restoreAutomatically)
            {
                _cancelTokenCheckRunningGame = new CancellationTokenSource();
                TaskFactory.Start("checkForGame", () =>
                {
                    if (CheckForRunningGame(game, 60000, _cancelTokenCheckRunningGame.Token))
                    {
                        RestoreGame(game);
                    }
                });
            }

            return true;
        }

        /// <summary>
        ///     Starts a new BigFish game.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="restoreAutomatically">if set to <c>true</c> [restore automatically].</param>
        /// <returns>true if the game started successfully else false</returns>
        private bool StartBigFishGame(Game game, bool restoreAutomatically)
        {
            // A path ending in GBLaunchGame.bfg is a generated launch file. Any other path is run
            // directly as an executable in the else branch.
            if (game.ExecutablePath.EndsWith("GBLaunchGame.bfg"))
            {
                // Rebuilds GBLaunchGame.bfg from the folder's LaunchGame.bfg before each start. If
                // that fails, no generated file exists and the original LaunchGame.bfg is started
                // instead.
                CreateNewBigFishStarter(game);
                if (File.Exists(game.ExecutablePath))
                {
                    // Process.Start with only a path uses the shell, so the .bfg file opens with
                    // its associated program.
                    Process.Start(game.ExecutablePath);
                }
                else if (File.Exists(Path.Combine(game.FolderPath, "LaunchGame.bfg")))
                {
                    Process.Start(Path.Combine(game.FolderPath, "LaunchGame.bfg"));
                }
                else
                {
                    return false;
                }

                // No process watch or restore is set up in this branch. The background task only
                // shows STARTING for 3 seconds and then BOOSTED.
                TaskFactory.Start("StartingBigFishGame", () =>
                {
                    BoostStateService.UpdateBoostState(BoostState.STARTING);
                    Thread.Sleep(3000);
                    BoostStateService.UpdateBoostState(BoostState.BOOSTED);
                });
            }
            else
            {
                Process process = null;
                try
                {
                    // RunAsDesktopUser returns a process id, which is turned into a Process here.
                    // An exception from either call counts as a failed start.
                    process = Process.GetProcessById(ProcessLauncher.RunAsDesktopUser(game.ExecutablePath, ""));
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.GameBoosterCore, string.Format("could not start game: {0}, {1}", game.ExecutablePath, e.Message));

                    if (restoreAutomatically)
                    {
                        RestoreGame(game, true);
                    }

                    return false;
                }

                // In this branch the calling thread blocks until the game and its child processes
                // exit, so StartGame returns only after the game has ended.
                if (restoreAutomatically && process != null)
                {
                    game.IsRunning = true;
                    BoostStateService.UpdateBoostState(BoostState.BOOSTED);

                    try
                    {
                        process.WaitForExit();
                    }
                    catch (Exception e)
                    {
                        // If waiting fails, the method still returns true, but IsRunning is reset
                        // and no restore is started.
                        Log.Error(LogModule.GameBoosterCore, string.Format("Waiting for process to exit failed: {0}", e.Message));
                        game.IsRunning = false;
                        return true;
                    }

                    // The cast to uint suits the WMI ParentProcessId query. Waits for child
                    // processes the game started, such as a launcher handing off to the real game.
                    WaitTillAllExited((uint)process.Id);

                    game.IsRunning = false;

                    // Returns false after the game has already run when no BoostService is set.
                    // StartGame then reports the start as failed.
                    if (BoostService == null)
                    {
                        return false;
                    }

                    RestoreGame(game);
                }
                else
                {
                    // Without a restore watch, the state goes straight to BOOSTED and the method
                    // returns at once.
                    BoostStateService.UpdateBoostState(BoostState.BOOSTED);
                }
            }

            return true;
        }

        /// <summary>
        /// Creates a new BigFish starter file.
        /// </summary>
        /// <param name="game">The game.</param>
        private void CreateNewBigFishStarter(Game game)
        {
            // Removes the earlier generated file so Save below writes a fresh copy. A failed
            // delete is only logged.
            if (File.Exists(game.ExecutablePath))
            {
                try
                {
                    File.Delete(game.ExecutablePath);
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.GameBoosterCore, string.Format("Could not delete file {0}: {1}", game.ExecutablePath, e.Message));
                }
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                // The template is LaunchGame.bfg in game.FolderPath. A load error, or a missing
                // BypassScreens node (a NullReferenceException), ends up in the catch below.
                doc.Load(Path.Combine(game.FolderPath, "LaunchGame.bfg"));
                // Sets BypassScreens to the text "1" and leaves the other parameters as in the
                // template.
                doc.SelectSingleNode("/bfg/message/params/BypassScreens").InnerText = ((int)1).ToString();
                // Saves to ExecutablePath, which is the GBLaunchGame.bfg path StartBigFishGame
                // checks right after this call.
                doc.Save(game.ExecutablePath);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.GameBoosterCore, string.Format("CreateNewBigFishStarter exception: {0}", e.Message));
            }
        }

        /// <summary>
        ///     Starts the local game and gets the game process.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="restoreAutomatically">if set to <c>true</c> [restore automatically].</param>
        /// <param name="timeout">The time to wait for the game to start.</param>
        /// There are (at least) two game types which we start locally.
        /// 1) games that can be started through our local launcher (e.g. gog games or games installed manually)
        ///    These games provide an executable (.exe) file, which is directly executed by the launcher.
        /// 2) games that cannot be started by our local launcher (some executable luncher provided by 3rd parties)
        ///    These games do not provide an executable file. Instead, a file is provided that opens (associates)
        ///    with a 3rd party program that is installed on the system of the user (e.g. http protocol file).
        /// <returns>true if the game was successfully started else false</returns>
        private bool StartLocalGame(Game game, bool restoreAutomatically, int timeout = 1)
        {
            // GameExists checks the file only in Standalone mode. For other modes that reach this
            // method through StartLauncherGame, it always succeeds.
            var gameExists = GameExists(game);
            if (gameExists.Response != EResponse.Success)
            {
                Log.Error(LogModule.GameBoosterCore,
                          $"can not find game executable to start locally: {game.ExecutablePath}");

                if (restoreAutomatically)
                {
                    RestoreGame(game, true);
                }

                return false;
            }

            Process process = null;

            // use process starter in 64-bit operating systems for shortcuts
            if (Environment.Is64BitOperatingSystem && FileUtils.IsShortcut(game.ExecutablePath))
            {
                // On 64-bit Windows a shortcut is started through the helper executable. It is
                // named without a folder, so it is looked up from the working directory or PATH.
                var psInfo = new ProcessStartInfo();
                psInfo.FileName = "Dalrotia.GameBooster.ProcessStarter.exe";
                // The path is wrapped in quotes so a path with spaces reaches the helper as one
                // argument.
                psInfo.Arguments = "\"" + game.ExecutablePath + "\"";
                psInfo.CreateNoWindow = true;
                psInfo.UseShellExecute = false;

                try
                {
                    var p = Process.Start(psInfo);
                    if (p != null)
                    {
                        // wait for process starter to return
                        p.WaitForExit();
                        // The helper's exit code is taken as the game's process id. GetProcessById
                        // throws ArgumentException when no process has that id, and the empty
                        // catch below leaves process null.
                        process = Process.GetProcessById(p.ExitCode);
                    }
                }
                catch (ArgumentException)
                {
                    // sometimes this randomly gets thrown if the process closes too fast
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.GameBoosterCore, string.Format("could not start game using process starter: {0}", e.Message));

                    if (restoreAutomatically)
                    {
                        RestoreGame(game, true);
                    }

                    return false;
                }
            }
            else
            {
                try
                {
                    // ProcessStartInfo defaults to shell execution here, so Start can return null
                    // when the shell reuses an existing process. That case takes the background
                    // scan below.
                    process = Process.Start(new ProcessStartInfo(game.ExecutablePath));
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.GameBoosterCore, string.Format("could not start game: {0}, {1}", game.ExecutablePath, e.Message));

                    if (restoreAutomatically)
                    {
                        RestoreGame(game, true);
                    }

                    return false;
                }
            }

            // A new source is made before either branch. The blocking branch passes its token
            // directly, and the background task reads the field when it runs.
            _cancelTokenCheckRunningGame = new CancellationTokenSource();

            // With a known process, this path blocks the caller until the game tree has exited.
            // Without one, a 60-second background scan stands in for it.
            if (restoreAutomatically && (process != null))
            {
                game.IsRunning = true;
                BoostStateService.UpdateBoostState(BoostState.BOOSTED);
                process.WaitForExit();
                WaitTillAllExited((uint)process.Id);
                // Checks whether the game started again after its first process exited. With the
                // default timeout of 1 ms this is one scan followed by a 500 ms sleep; Steam mode
                // gives 30000 ms.
                var hasExited = CheckForRunningGame(game, timeout, _cancelTokenCheckRunningGame.Token);
                game.IsRunning = false;
                // true means no matching process was found, or the scan was cancelled. When the
                // game was found again, the nested watch in CheckForRunningGame has handled the
                // restore.
                if (hasExited)
                {
                    RestoreGame(game);
                }
            }
            else if (restoreAutomatically)
            {
                // Process is unknown here, for example when the helper returned an id with no
                // process. The game is then looked for by name.
                TaskFactory.Start("checkForGame", () =>
                {
                    if (CheckForRunningGame(game, 60000, _cancelTokenCheckRunningGame.Token))
                    {
                        RestoreGame(game);
                    }
                });
            }

            return true;
        }

        /// <summary>
        ///     Waits for games launchers to exit.
        /// </summary>
        /// <param name="processId">The process id.</param>
        private void WaitTillAllExited(uint processId)
        {
            // Uses WMI to list the direct children of processId. The method calls itself for each
            // child, so the whole tree below the game is waited on, depth first.
            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ParentProcessId=" + processId);
            ManagementObjectCollection processList = searcher.Get();

            // An empty result ends the recursion.
            if (processList.Count <= 0)
            {
                return;
            }

            foreach (ManagementObject tempPro in processList)
            {
                // WMI gives ProcessId as a uint, which is unboxed here.
                var tempId = (uint)tempPro["ProcessId"];

                // Skips this service's own process when it shows up as a child. Waiting on it
                // would block forever.
                if (tempId == Process.GetCurrentProcess().Id)
                {
                    //happens in cases where the process id is reused
                    continue;
                }

                // Grandchildren are waited on before their parent. Because the query runs before
                // any wait, children started later by a process in the tree are not seen.
                WaitTillAllExited(tempId);

                try
                {
                    // GetProcessById throws if the child has already exited. That is logged, and
                    // the loop goes on with the next child.
                    using (Process process = Process.GetProcessById((int)tempId))
                    {
                        process.WaitForExit();
                    }
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.GameBoosterCore, string.Format("could not get process from id: {0}", e.Message));
                }
            }
        }

        /// <summary>
        ///     Cancels the running game check.
        /// </summary>
        /// <returns>
        ///     true if successful else false
        /// </returns>
        public DefaultResponse CancelRunningGameCheck()
        {
            // Only cancels the source the field holds now. Watches already running with an older
            // token are not affected. The response is always Success.
            if ((_cancelTokenCheckRunningGame != null) && !_cancelTokenCheckRunningGame.IsCancellationRequested)
            {
                _cancelTokenCheckRunningGame.Cancel();
            }

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        ///     Checks if the game executable exists.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <returns>true if game exists else false</returns>
        public DefaultResponse GameExists(Game game)
        {
            // Only Standalone games are checked on disk. Every other StartMode returns Success
            // without looking at ExecutablePath.
            if (game.StartMode == Game.StartModes.Standalone)
            {
                if (!FileUtils.FileExistsEnv(game.ExecutablePath, true))
                {
                    Log.Error(LogModule.GameBoosterCore, string.Format("Could not start game: {0}, file does not exist: {1}", game.Name, game.ExecutablePath));
                    return new DefaultResponse { Response = EResponse.Failure };
                }

                // A shortcut must also point to a target that exists. Otherwise starting it would
                // fail after the .lnk file itself passed the check.
                if (FileUtils.IsShortcut(game.ExecutablePath) && !FileUtils.ShortcutTargetExists(game.ExecutablePath))
                {
                    Log.Error(LogModule.GameBoosterCore, string.Format("Could not start game: {0}, shortcut target does not exist: {1}", game.Name, game.ExecutablePath));
                    return new DefaultResponse { Response = EResponse.Failure };
                }
            }
            // Reached when no check failed, including every non-Standalone mode.
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        ///     Checks for running game runs a method as sometimes a game restarts itself.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="timeoutInMs">The timeout in ms.</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns>true if the game is no longer running else false</returns>
        private bool CheckForRunningGame(Game game, int timeoutInMs, CancellationToken cancelToken)
        {
            // Returns true when no process is found before the timeout or cancellation. Returns
            // false when a process was found and this call's own nested check handled the end of
            // the game.
            Process process = GetGameProcess(game, timeoutInMs, ref cancelToken);

            // A process found just as cancellation is requested is ignored, and the method returns
            // true as if nothing were found.
            if ((process != null) && !cancelToken.IsCancellationRequested)
            {
                game.IsRunning = true;

                // Goes through the null-checked wrapper, because this runs on background tasks.
                UpdateBoostState(BoostState.BOOSTED);
                try
                {
                    process.WaitForExit();
                    WaitTillAllExited((uint)process.Id);
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.GameBoosterCore, e.Message);
                }

                // Uplay mode gets one more search of up to 10 seconds, since a second matching
                // process may follow the first. That second process and its children are waited on
                // too.
                if (game.StartMode == Game.StartModes.Uplay)
                {
                    process = GetGameProcess(game, 10000, ref cancelToken);
                    if (process != null)
                    {
                        try
                        {
                            process.WaitForExit();
                            WaitTillAllExited((uint)process.Id);
                        }
                        catch (Exception e)
                        {
                            Log.Error(LogModule.GameBoosterCore, e.Message);
                        }
                    }
                }

                // Recursive check for a restarted game: a timeout of 1 gives a single scan. If
                // another matching process is found, the nested call waits for it and checks
                // again, so the restore happens only after the last instance has exited.
                if (CheckForRunningGame(game, 1, cancelToken))
                {
                    RestoreGame(game);
                }

                // Returns false so the caller does not call RestoreGame again; the nested call
                // above has already decided on the restore.
                return false;
            }

            // Reached on timeout or cancellation. Callers take true as a sign to restore.
            return true;
        }

        /// <summary>
        /// Gets a game process.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="timeoutInMs">The timeout in ms.</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns>the process of the game</returns>
        private Process GetGameProcess(Game game, int timeoutInMs, ref CancellationToken cancelToken)
        {
            // Polls the process list until a match is found, the timeout passes or the token is
            // cancelled. Each pass adds a fixed 500 ms, so a timeout of 60000 allows up to 120
            // passes.
            Process process = null;
            var time = 0;

            // The token is passed by ref, but it is only read here. Cancellation is checked only
            // between passes, not during the scan.
            while ((process == null) && (time < timeoutInMs) && !cancelToken.IsCancellationRequested)
            {
                Process[] procs = Process.GetProcesses();
                // Keeps only letters and digits and lowercases them. Example: "My Game: Part 2"
                // becomes "mygamepart2", which matches a process named "MyGame_Part2".
                var name1 = Regex.Replace(game.Name, @"[^\p{L}\p{N}]+", "").ToLower();

                foreach (Process p in procs)
                {
                    try
                    {
                        // Processes started before LastPlayed belong to earlier sessions and are
                        // skipped. Reading StartTime can throw for protected processes, and that
                        // is caught below.
                        if (game.LastPlayed > p.StartTime)
                        {
                            continue;
                        }

                        var owner = ProcessFunctions.GetProcessOwner(p);
                        // Skips system-owned processes and those with no owner.
                        if (owner.Contains("NT AUTHORITY") || owner.Contains("Window Manager") || owner == "")
                        {
                            continue;
                        }

                        var name2 = Regex.Replace(p.ProcessName, @"[^\p{L}\p{N}]+", "").ToLower();
                        var title2 = Regex.Replace(p.MainWindowTitle, @"[^\p{L}\p{N}]+", "").ToLower();

                        // Matches by normalized process name. Containment in either direction
                        // counts, so a short name can match a longer process name.
                        if (name1 == name2 || name2.Contains(name1) || name1.Contains(name2))
                        {
                            process = p;
                            break;
                        }

                        // applicationframehost is skipped before the title check, so a hosted
                        // window title cannot match it.
                        if (name2 == "applicationframehost")
                        {
                            continue;
                        }
                        // The title check is not used in Dynamic mode. && binds tighter than ||,
                        // so the empty-title guard applies only to the last test.
                        if (game.StartMode != Game.StartModes.Dynamic &&
                            (name1 == title2 || title2.Contains(name1) || name1.Contains(title2) && title2 != ""))
                        {
                            process = p;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(LogModule.GameBoosterCore, string.Format("CheckForRunningGame error: {0}", e.Message));
                    }
                }

                // The sleep runs after every pass, including the one that found a match, so each
                // call takes at least 500 ms.
                Thread.Sleep(500);
                time += 500;

                // Fires once, after exactly 20 passes (10000 ms). A game still not found by then
                // is shown as BOOSTED anyway.
                if (time == 10000)
                {
                    UpdateBoostState(BoostState.BOOSTED);
                }
            }

            return process;
        }

        /// <summary>
        /// Update the state of the game boost.
        /// </summary>
        /// <param name="newState">The new state.</param>
        private void UpdateBoostState(BoostState newState)
        {
            // Null check so a watch on a background task does not fail when the state service is
            // not set.
            if (BoostStateService != null)
            {
                BoostStateService.UpdateBoostState(newState);
            }
        }

        /// <summary>
        ///     Restores the overclock.
        /// </summary>
        /// <param name="game">The game.</param>
        /// <param name="error">if set to <c>true</c> [error].</param>
        private void RestoreGame(Game game, bool error = false)
        {
            // IsRunning is cleared even when the restore itself is skipped below.
            game.IsRunning = false;

            // Normal ends within 90 seconds of LastPlayed are ignored, so no restore is made.
            // Example: a game that closes 40 s after starting causes no restore; an error restore
            // is made at once.
            if (!error && (DateTime.Now - game.LastPlayed < new TimeSpan(0, 0, 90)))
            {
                return;
            }

            if (BoostService != null)
            {
                // Restore runs on its own task, so the watch thread that called this is not
                // blocked. With BoostService null, no restore is made.
                TaskFactory.Start("RestoreGameAutomatically", () => BoostService.Restore(game, false));
            }
        }
    }
}
