/*
 * Runs a defragmentation pass over favorite game folders, one disk volume at a time. Defrag groups
 * the requested paths by their two-character volume prefix and pairs each group with the game
 * install directories on the same volume. It then passes a loop over those groups to
 * TaskFactory.Start. For each volume the loop rewrites two script list files under the relative
 * sdf folder, creates a new DefragDll and starts it. It then waits on the shared _isBusy flag
 * until the engine's progress reaches 100 and onProgess calls Stop, or until the start fails.
 * ProgressChanged relays the engine's progress scaled by the number of volumes.
 */
#region

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Dalrotia.GameBooster.Core.CommonUtils;
    using Dalrotia.GameBooster.Core.Contracts;
    using Dalrotia.SystemSpeedup.Core.Host.Utilities;
    using Microsoft.Practices.Unity;
    using System.ComponentModel;
    using TaskFactory = Dalrotia.GameBooster.Core.CommonUtils.TaskFactory;
    using Dalrotia.SystemSpeedup.Core.Host;
    using System.Threading;

#endregion

namespace Dalrotia.GameBooster.Core.Host.Services
{
    public class DefragService : IDefragService
    {
        #region Fields

        /// <summary>
        /// The two-character volume prefix of the group being processed, passed to DefragDll.Start.
        /// </summary>
        private string _volume;
        /// <summary>
        /// Shared gate between Defrag, the task loop, onProgess and Stop: while it is true, new
        /// Defrag calls return Busy and the loop does not start the next volume.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// The engine for the current volume; it is replaced on each loop pass and is stopped and
        /// disposed by Stop.
        /// </summary>
        private DefragDll _defragDll;
        /// <summary>
        /// Volume groups from the latest Defrag call; onProgess uses its count to scale progress.
        /// </summary>
        private List<DefragInfo> _tasks;

        #endregion

        #region Public Properties

        /// <summary>
        /// Filled by Unity property injection when the service is resolved through the container.
        /// </summary>
        [Dependency]
        public UnityContainer Container { get; set; }
        /// <summary>
        /// Supplies the install locations that createDefragTasks matches against each favorite's
        /// volume.
        /// </summary>
        [Dependency]
        public IGameService GamesService { get; set; }

        #endregion

        public event ProgressChangedEventHandler ProgressChanged;

        #region Public Methods

        public DefaultResponse Defrag(DefragArgs defragArgs)
        {
            if (_isBusy)
            {
                return new DefaultResponse() { Response = EResponse.Busy };
            }

            // The list is rebuilt on every accepted call, so onProgess always scales by the
            // volumes of the most recent request.
            _tasks = createDefragTasks(defragArgs.FavoriteGamesPaths);

            if (_tasks == null)
            {
                return new DefaultResponse() { Response = EResponse.Fail };
            }

            // Success here only means the groups were built and passed on; an engine that refuses
            // to start is logged inside the loop, not reported to the caller.
            TaskFactory.Start("RunDefragTasks", () =>
            {
                foreach (var task in _tasks)
                {
                    // On the first pass _isBusy is already false. On later passes the loop waits
                    // until the previous volume's run has cleared it, either through Stop at 100
                    // percent or through a failed Start.
                    SpinWait.SpinUntil(() => !_isBusy);
                    _volume = task.Volume;

                    // Both list files are rewritten before each Start, so they hold only this
                    // volume's directories and favorites.
                    writeGameDirectoriesConfigFile(task.InstallLocations);
                    writeFavoriteGamesConfigFile(task.favoriteGames);

                    // A new engine is created per volume because Stop disposed the previous one.
                    _defragDll = new DefragDll();
                    _defragDll.OnProgress += onProgess;
                    _defragDll.OnAnalysisComplete += onAnaysisCompleted;

                    Log.Info(LogModule.DefragEngine, "start defragmenting...");
                    // Set before Start so that concurrent Defrag calls see Busy and the next loop
                    // pass waits for this run.
                    _isBusy = true;
                    if (!_defragDll.Start(_volume, "DefragGameOptimization.sdf", 0))
                    {
                        // Clearing the flag on a failed start lets the loop move on to the next
                        // volume instead of spinning forever.
                        _isBusy = false;
                        Log.Error(LogModule.DefragEngine, "Defragger is busy");
                    }
                }
            });

            return new DefaultResponse() { Response = EResponse.Success };
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Groups favorites by the first two characters of their path, compared case-sensitively.
        /// For example, "C:\G\A", "D:\X" and "C:\G\B" give two tasks: C: with A and B, and D: with
        /// X. Paths shorter than two characters make Substring throw.
        /// </summary>
        private List<DefragInfo> createDefragTasks(List<string> favoriteGamesPaths)
        {
            var installLocations = GamesService.GetInstallLocations();
            var dirs = installLocations.Dirs;
            List<DefragInfo> tasks = new List<DefragInfo>();

            foreach (var fav in favoriteGamesPaths)
            {
                var index = tasks.FindIndex((d) => d.Volume == fav.Substring(0, 2));
                if (index >= 0)
                {
                    tasks[index].favoriteGames.Add(fav);
                }
                else
                {
                    List<string> favoriteGamesPath = new List<string>();
                    favoriteGamesPath.Add(fav);

                    List<string> installLocation = new List<string>();
                    // Install directories are collected once, when a volume's task is first
                    // created, so later favorites on that volume reuse the same list.
                    foreach (var dir in dirs)
                    {
                        if (dir.Substring(0, 2) == fav.Substring(0, 2))
                        {
                            installLocation.Add(dir);
                        }

                    }

                    tasks.Add( new DefragInfo() { favoriteGames = favoriteGamesPath, InstallLocations = installLocation, Volume = fav.Substring(0, 2) });
                }
            }

            return tasks;
            
        }

        /// <summary>
        /// Writes one numbered FileSelect/FileActions block per favorite, starting at
        /// FavoriteGame1. A null list returns false, and an empty list writes an empty file.
        /// </summary>
        private bool writeFavoriteGamesConfigFile(List<string> favoriteGamesPaths)
        {

            if(favoriteGamesPaths == null)
            {
                return false;
            }
            var builder = new StringBuilder();
            StreamWriter firstSteamGameFile2 = null;
            int i = 1;
            
            foreach (var fav in favoriteGamesPaths)
            {
                builder.Append("SetVariable(FavoriteGame" + i + ",\"");
                builder.Append(fav);
                builder.Append("\")");
                builder.Append(Environment.NewLine);
                builder.Append("FileSelect");
                builder.Append(Environment.NewLine);
                builder.Append("DirectoryName(\"!FavoriteGame" + (i).ToString() + "!\")");
                builder.Append(Environment.NewLine);
                builder.Append("or DirectoryPath(\"!FavoriteGame" + (i).ToString() + "!\")");
                builder.Append(Environment.NewLine);

                // The not(...) clause leaves directories, save folders and save files out of the
                // selection for this favorite.
                builder.Append("and not(");
                builder.Append(Environment.NewLine);
                builder.Append("Directory(Yes)");
                builder.Append(Environment.NewLine);

                builder.Append("or DirectoryName(\"quicksave * \")");
                builder.Append(Environment.NewLine);
                builder.Append("or DirectoryName(\"save * \")");
                builder.Append(Environment.NewLine);
                builder.Append("or FileName(\" *.sav\")");
                builder.Append(Environment.NewLine);
                builder.Append("or FileName(\" *.save\")");
                builder.Append(Environment.NewLine);
                builder.Append(")");
                builder.Append(Environment.NewLine);


                builder.Append("FileActions");
                builder.Append(Environment.NewLine);

                builder.Append("Defragment(Fast) Defragment() MoveUpToZone() FastFill(WithShuffling)");
                builder.Append(Environment.NewLine);

                builder.Append("SetVariable(FavGameZoneEnd, ZoneEnd)");
                builder.Append(Environment.NewLine);

                builder.Append("SetVariable(FavGAP, VolumeSize * 0.05)");
                builder.Append(Environment.NewLine);

                builder.Append("FileEnd");
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);
                i++;
            }

            try
            {
                // The path is relative, so it resolves against the process's current directory.
                firstSteamGameFile2 = new StreamWriter("sdf\\List - Favorite Games.txt");
                firstSteamGameFile2.Write(builder.ToString());
            }
            catch (Exception exc)
            {
                Log.Error(LogModule.DefragEngine, string.Format("Error writing defrag favorites games config file: {0}", exc.Message));
                return false;
            }
            finally
            {
                if (firstSteamGameFile2 != null)
                {
                    firstSteamGameFile2.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Numbering starts at GamesDirectoryPath0. A null or empty list returns false and leaves
        /// any existing file at this path untouched, and the engine then starts with whatever the
        /// file already holds.
        /// </summary>
        private bool writeGameDirectoriesConfigFile(List<string>  list)
        {
            if (list == null ||  list.Count < 1)
            {
                return false;
            }

            var builder = new StringBuilder();
            StreamWriter firstSteamGameFile = null;
            int i = 0;

           

            foreach (var dir in list)
            {
                builder.Append("SetVariable(GamesDirectoryPath" + (i).ToString() + ",\"");
                builder.Append(dir);
                builder.Append("\")");
                builder.Append(Environment.NewLine);
                i++;
            }


            builder.Append(Environment.NewLine);
            builder.Append("SetVariable(SteamAppPath,\"0\")" + Environment.NewLine);
            builder.Append("SetVariable(DesuraAppPath,\"0\")" + Environment.NewLine);
            builder.Append("SetVariable(OriginAppPath,\"0\")" + Environment.NewLine);
            builder.Append("SetVariable(OtherAppPath,\"0\")" + Environment.NewLine);
            builder.Append(Environment.NewLine);

            builder.Append("SetVariable(GameDirList, \"!GamesDirectoryPath!/ !SteamGamesPath!/ !DesuraGamesPath!/ !OriginGamesPath!/ !OtherGamesPath!\")");
            // i equals the count here, so the loop runs from count minus one down to 0 and writes
            // count entries.
            for (i--; i >= 0; i--)
            {
                builder.Append("\"!GamesDirectoryPath" + i + "!/,");
            }
            // The list is non-empty here, so at least one entry was appended. This drops its
            // trailing comma. With two directories the tail reads
            // "!GamesDirectoryPath1!/,"!GamesDirectoryPath0!/).
            builder.Remove(builder.Length - 1, 1);
            builder.Append(")");


            try
            {
                firstSteamGameFile = new StreamWriter("sdf\\List - Game Directories.txt");
                firstSteamGameFile.Write(builder.ToString());
            }
            catch (Exception exc)
            {
                Log.Error(LogModule.DefragEngine, string.Format("Error writing defrag game directories config file: {0}", exc.Message));
                return false;
            }
            finally
            {
                if (firstSteamGameFile != null)
                {
                    firstSteamGameFile.Close();
                }
            }

            return true;
        }

        private void onAnaysisCompleted()
        {
        }

        /// <summary>
        /// The engine reports per-volume progress. For example, with two volumes a progress of 50
        /// is reported as 25.
        /// </summary>
        private void onProgess(float progress)
        {
            float diviser = 1f/_tasks.Count;
            // Reaching 100 ends this volume's run: Stop clears _isBusy, and the waiting loop then
            // starts the next volume.
            if ((int)progress >= 100)
            {
                Stop();
            }

            // The user state carries _isBusy, which is false once Stop has run at 100.
            ProgressChanged.Invoke(this, new ProgressChangedEventArgs((int)(diviser * progress), _isBusy));
        }

        /// <summary>
        /// Besides ending a run at 100 percent, an external call clears _isBusy, so the task loop
        /// proceeds to its next volume.
        /// </summary>
        public DefaultResponse Stop()
        {
            _isBusy = false;
            Log.Info(LogModule.DefragEngine, "Stopping: " + (_defragDll != null));
            if (_defragDll != null)
            {
                _defragDll.Stop();
                _defragDll.Dispose();
            }

            return new DefaultResponse() { Response = Contracts.EResponse.Success };
        }

        #endregion
    }

    /// <summary>
    /// One unit of work per volume: the favorites on that volume and the install directories that
    /// share its prefix.
    /// </summary>
    public class DefragInfo
    {
        public List<string> favoriteGames { get; set; }
        public List<string> InstallLocations { get; set; }
        public string Volume { get; set; }
    }
}
