/*
 * Keeps an in-memory list of games in step with the "Games" database table. Games are checked,
 * turned into column-name/string dictionaries and inserted, then added to the list with the id
 * read back from the table by name. GetGames loads the list from the table on first use and can
 * run game detection: detected games are bulk-added, then folder sizes of up to ten most recently
 * played games are refreshed on a background task. The Set methods queue their column updates on
 * background tasks and return before the write happens, only logging a failed update. The
 * file-system backend is resolved lazily by InitBackends, which the add, save and size paths call
 * first; validation uses it without a null check.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Core.Service.Interface;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using Log = Dalrotia.GameBooster.Core.CommonUtils.Log;
using Dalrotia.GameBooster.Core.Host.Database;
using Dalrotia.GameBooster.Core.CommonUtils;

// ReSharper disable PossibleLossOfFraction

namespace Dalrotia.GameBooster.Core.Host.Services
{
    public class GameService : IGameService
    {
        /// <summary>
        /// Table name passed to every database call in this class.
        /// </summary>
        private const string _tableName = "Games";
        /// <summary>
        /// Set when SearchAndSaveNewGames starts and cleared when detection fails, when the cache
        /// is empty, or in the finally of the background size task; GetGames skips detection while
        /// it is set.
        /// </summary>
        private bool _gameDetectionIsBusy = false;
        /// <summary>
        /// Number of UpdateGameSizeAsync tasks started and not yet finished; new requests are
        /// dropped once it reaches 10.
        /// </summary>
        private int _updateSizeCount = 0;
        /// <summary>
        /// Stays null until InitBackends resolves it from the container; a failed resolve leaves it
        /// null so the next call tries again.
        /// </summary>
        private IFileSystemBackend _fileSystem;

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public IDetectGamesService DetectGamesService { get; set; }
        [Dependency]
        public IUnityContainer Container { get; set; }


        /// <summary>
        /// Cache of known games, null until the first load or add creates it; edits to it are made
        /// under lock on the list itself.
        /// </summary>
        private List<Game> _games { get; set; }
        private List<Game> _detectedGames { get; set; }

        private Game _selectedGame = new Game();


        /// <summary>
        /// Constructor
        /// </summary>
        
        public GameService()
        {
            _detectedGames = new List<Game>();
        }



        /// <summary>
        /// Each game goes through GenerateDbItem and is dropped silently when that returns null
        /// (invalid, duplicate or no folder). Ok is returned when nothing is left to insert. Games
        /// join the cache only after the bulk insert succeeds, so a failed insert caches none of
        /// them.
        /// </summary>
        private DefaultResponse AddGame(List<Game> games)
        {
            if (!InitBackends())
            {
                return new DefaultResponse { Response = EResponse.Error };
            }

            if (_games == null)
            {
                _games = new List<Game>();
            }

            var dbItems = new List<Dictionary<string, string>>();
            var addedGames = new List<Game>();
            foreach (var game in games)
            {
                var dbItem = GenerateDbItem(game);
                if (dbItem != null)
                {
                    dbItems.Add(dbItem);
                    addedGames.Add(game);
                }
            }

            DefaultResponse returnValue;
            if (dbItems.Any())
            {
                if (!DatabaseService.BulkInsert(_tableName, dbItems))
                {
                    Log.Error(LogModule.Core, "could not bulk insert games into db");
                    return new DefaultResponse { Response = EResponse.Error };
                }

                lock (_games)
                {
                    foreach (var game in addedGames)
                    {
                        // One select per game, matched by Name; the row id is only known after the
                        // insert.
                        game.Id = getGameIdFromDB(game);
                        _games.Add(game);
                    }

                    returnValue = new DefaultResponse { Response = EResponse.Ok };
                }
            }
            else
            {
                return new DefaultResponse { Response = EResponse.Ok };
            }

            return returnValue;
        }

        /// <summary>
        /// Returns false only when resolving the backend throws; once resolved it is reused for
        /// every later call.
        /// </summary>
        private bool InitBackends()
        {
            if (_fileSystem == null)
            {
                try
                {
                    _fileSystem = Container.Resolve<IFileSystemBackend>();
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Core, "Could not resolve IFileSystemBackend: " + ex.Message);
                    return false;
                } 
            }

            return true;
        }

        /// <summary>
        /// Adds one game; InvalidInput means validation failed or the game is already known, and
        /// Error means the backend could not be resolved or the game could not be stored.
        /// </summary>
        public DefaultResponse AddGame(Game game)
        {
            if (!InitBackends())
            {
                return new DefaultResponse { Response = EResponse.Error };
            }

            // A null result covers a null game, a game with no name, executable or launcher, no
            // folder, a duplicate of a cached game, or failed validation; all are reported as
            // InvalidInput below.
            var dbItem = GenerateDbItem(game);

            bool result = false;
            if (dbItem != null)
            {
                result = DatabaseService.Insert(_tableName, dbItem);
            }
            else
            {
                Log.Error(LogModule.Core, "validating new game failed");
                return new DefaultResponse { Response = EResponse.InvalidInput };
            }

            if (!result)
            {
                Log.Error(LogModule.Core, "could not save new game in db");
                return new DefaultResponse { Response = EResponse.Error };
            }

            // Only games that arrive with Id 0 get an id from the table and join the cache; a game
            // passed with a non-zero Id is inserted but not cached here.
            if (game.Id == 0 & result)
            {
                game.Id = getGameIdFromDB(game);
                lock (_games)
                {
                    _games.Add(game);
                }  
            }

            // A size of 0 starts a background measurement, which needs the Id set above because
            // the size update is keyed by Id.
            if (game.GameSize == 0)
            {
                UpdateGameSizeAsync(game);
            }

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Skips games without an id, since the size write targets the row by Id, and drops the
        /// request when 10 measurements are already running.
        /// </summary>
        private void UpdateGameSizeAsync(Game game)
        {
            if (game.Id == 0)
            {
                return;
            }

            if (_updateSizeCount >= 10)
            {
                return;
            }

            _updateSizeCount++;
            TaskFactory.Start("UpdateGameSize", () =>
            {
                UpdateGameSize(game);
                _updateSizeCount--;
            });
        }

        /// <summary>
        /// Returns the stored size without touching the disk when the backend is missing or, unless
        /// forceUpdate is set, when the size was measured within the last day; for example a
        /// SizeTimestamp ten hours old returns GameSize as is. Otherwise it measures the folder,
        /// stores size and timestamp on the game and queues a write of both columns keyed by Id.
        /// </summary>
        public long UpdateGameSize(Game game, bool forceUpdate = false)
        {
            if (!InitBackends())
            {
                return game.GameSize;
            }

            if (!forceUpdate && game.SizeTimestamp > DateTime.Now - TimeSpan.FromDays(1))
            {
                return game.GameSize;
            }

            if(game.FolderPath == null 
                || game.FolderPath == "" 
                || (_fileSystem != null && !_fileSystem.DirectoryExists(game.FolderPath)))
            {
                // A missing or empty folder yields 0 without changing the game's stored size or
                // timestamp.
                return 0L;
            }

            var size = _fileSystem.GetDirectorySize(game.FolderPath);
            game.GameSize = size;
            game.SizeTimestamp = DateTime.Now;

            TaskFactory.Start("SetGameSizeInDB", () =>
            {
                var result = DatabaseService.Update(_tableName, new Dictionary<string, string>
                {
                    { GamesTableColumn.SizeTimestamp.ToString(), TableHelper.FromDateTime(game.SizeTimestamp) },
                    { GamesTableColumn.GameSize.ToString(), size.ToString() }
                }, new Dictionary<string, string>
                {
                    { GamesTableColumn.Id.ToString(), game.Id.ToString() }
                });

                if (!result)
                {
                    Log.Error(LogModule.Core, "could not update game size in DB");
                }
            });

            return size;
        }

        /// <summary>
        /// Mutates the passed game while checking it: fills DisplayName from Name, derives
        /// FolderPath, then runs validation, which may replace BackgroundPicture and normalise path
        /// separators. The duplicate check with GameComparer runs under the cache lock before
        /// validation, and only a game passing every step is mapped to columns.
        /// </summary>
        private Dictionary<string, string> GenerateDbItem(Game game)
        {
            if (game == null)
            {
                return null;
            }

            if (_games == null)
            {
                _games = new List<Game>();
            }

            // Rejected here only when all three identifiers are empty; validation later demands a
            // Name regardless.
            if (game.Name == "" && game.ExecutablePath == "" && game.LauncherId == 0)
            {
                return null;
            }

            if (String.IsNullOrWhiteSpace(game.DisplayName))
            {
                game.DisplayName = game.Name;
            }

            // The folder is derived only when the executable exists, e.g. ExecutablePath
            // C:\Games\X\x.exe with an empty FolderPath gives FolderPath C:\Games\X.
            if (game.FolderPath == "" && _fileSystem != null && _fileSystem.FileExists(game.ExecutablePath))
            {
                game.FolderPath = Path.GetDirectoryName(game.ExecutablePath);
            }

            if (game.FolderPath == "")
            {
                Log.Error(LogModule.Core, "can not add game with empty FolderPath: " + game.Name);
                return null;
            }

            lock (_games)
            {
                var gameComparer = new GameComparer();
                if (_games.Exists(a => gameComparer.Equals(a, game)))
                {
                    return null;
                }
            }

            try
            {
                game = validateGameData4DB(game);
            }
            catch(InvalidDataException ex)
            {
                Log.Error(LogModule.Core, "[validateGameData4DB]validating of new game failed: " + game.Name + " " + ex.Message);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Core, String.Format("validating of new game failed: {0} {1}", ex.Message, ex.InnerException));
                return null;
            }

            return GetStructForDb(game);
        }

        /// <summary>
        /// Maps every stored property to its column name with TableHelper conversions; Id is not
        /// included, so the table assigns it on insert and Update never changes it. OnQueryGameItem
        /// reads the same columns back.
        /// </summary>
        private static Dictionary<string, string> GetStructForDb(Game game)
        {
            var dbItem = new Dictionary<string, string>
            {
                { GamesTableColumn.Name.ToString(), game.Name },
                { GamesTableColumn.Publisher.ToString(), game.Publisher },
                { GamesTableColumn.ExecutablePath.ToString(), game.ExecutablePath },
                { GamesTableColumn.FolderPath.ToString(), game.FolderPath },
                { GamesTableColumn.GameSize.ToString(), TableHelper.FromLong(game.GameSize) },
                { GamesTableColumn.LastPlayed.ToString(), TableHelper.FromDateTime(game.LastPlayed) },
                { GamesTableColumn.PathSaveGames.ToString(), game.PathSaveGames },
                { GamesTableColumn.PathIcon.ToString(), game.PathIcon },
                { GamesTableColumn.UiConfig.ToString(), game.BackgroundPicture }, // was BackgroundPicture, a column the table lacks; read back from UiConfig
                { GamesTableColumn.PathRamDisk.ToString(), game.PathRamDisk },
                { GamesTableColumn.UseRamDisk.ToString(), TableHelper.FromBool(game.UseRamDisk) },
                { GamesTableColumn.IsFavorite.ToString(), TableHelper.FromBool(game.IsFavorite) },
                { GamesTableColumn.RamDiskAvailable.ToString(), TableHelper.FromBool(game.RamDiskAvailable) },
                { GamesTableColumn.StartMode.ToString(), game.StartMode.ToString() },
                { GamesTableColumn.LauncherId.ToString(), TableHelper.FromNullableLong(game.LauncherId) },
                { GamesTableColumn.IsOptimized.ToString(), TableHelper.FromBool(game.IsOptimized) },
                { GamesTableColumn.LastOptimization.ToString(), TableHelper.FromDateTime(game.LastOptimization) },
                { GamesTableColumn.ExtraRamDiskSpace.ToString(), game.ExtraRamDiskSpace.ToString() },
                { GamesTableColumn.PercentMinFreeRam.ToString(), game.PercentMinFreeRam.ToString() },
                { GamesTableColumn.DisplayName.ToString(), game.DisplayName },
                { GamesTableColumn.SizeTimestamp.ToString(), TableHelper.FromDateTime(game.SizeTimestamp) }
            };
            return dbItem;
        }

        /// <summary>
        /// Validates synchronously and then rewrites the whole row by Id on a background task, so
        /// Ok means the checks passed, not that the row changed. Unlike AddGame it does no
        /// duplicate check and leaves the cache alone; only InvalidDataException is turned into
        /// InvalidInput, other exceptions reach the caller.
        /// </summary>
        public DefaultResponse SaveGame(Game game)
        {
            if (!InitBackends())
            {
                return new DefaultResponse { Response = EResponse.Error };
            }

            if (_games == null)
            {
                _games = new List<Game>();
            }

            if (game.Name == "" && game.ExecutablePath == "" && game.LauncherId == 0)
            {
                return new DefaultResponse { Response = EResponse.InvalidInput };
            }

            if (game.FolderPath == "")
            {
                // Unlike GenerateDbItem, the folder is derived here without checking that the
                // executable exists.
                game.FolderPath = Path.GetDirectoryName(game.ExecutablePath);
            }

            try
            {
                game = validateGameData4DB(game);
            }
            catch (InvalidDataException)
            {
                return new DefaultResponse { Response = EResponse.InvalidInput };
            }

            TaskFactory.Start("SaveGameInDB", () =>
            {
                var dbItem = GetStructForDb(game);

                Dictionary<string, string> searchAttributes = new Dictionary<string, string>
                {
                    {"Id", game.Id.ToString()},
                };

                var result = DatabaseService.Update(_tableName, dbItem, searchAttributes);
                if (!result)
                {
                    Log.Error(LogModule.Core, "could not update RamDisk in DB");
                }
            });

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Loads the cache from the table when it is null or empty, and runs detection on the
        /// calling thread when asked and no detection is running. Without onlyFavorites the live
        /// cached list itself is returned. With onlyFavorites, and no favorites yet, up to three
        /// games are turned into favorites both in memory and in the table.
        /// </summary>
        public GameListResponse GetGames(bool searchNewGames, bool onlyFavorites = false)
        {
            if (_games == null || _games.Count == 0)
            {
                getGamesFromDB();
            }

            if (searchNewGames && !_gameDetectionIsBusy)
            {
                SearchAndSaveNewGames();
            }

            if (onlyFavorites)
            {
                lock (_games)
                {
                    var games = new List<Game>();

                    foreach (var game in _games)
                    {
                        if (game.IsFavorite)
                        {
                            games.Add(game);
                        }
                    }

                    if (games.Count == 0)
                    {
                        //show random games; ordered by lastplayed, the last 3
                        if(_games.Count > 3)
                        {
                            // Ascending sort by LastPlayed, so the tail holds the most recently
                            // played; this reorders the cache itself. With 5 games Skip(2) takes
                            // the last 3.
                            _games.Sort((x, y) => DateTime.Compare(x.LastPlayed, y.LastPlayed));
                            games.AddRange(_games.Skip(Math.Max(0, _games.Count() - 3)));

                            //set these games as favorites
                            foreach (var game in games)
                            {
                                game.IsFavorite = true;
                                SetFavorite(new GameSetFavoriteArgs
                                {
                                    Id = game.Id,
                                    Value = true
                                });
                            }
                        }
                        else
                        {
                            // With three or fewer games Skip(0) takes all of them in their current
                            // order, e.g. 2 games both become favorites.
                            games.AddRange(_games.Skip(Math.Max(0, _games.Count() - 3)));

                            //set these games as favorites
                            foreach (var game in games)
                            {
                                game.IsFavorite = true;
                                SetFavorite(new GameSetFavoriteArgs
                                {
                                    Id = game.Id,
                                    Value = true
                                });
                            }
                        }
                    }
                    
                    return new GameListResponse
                    {
                        Response = EResponse.Ok,
                        Games = games
                    };
                }
            }
            else
            {
                return new GameListResponse
                {
                    Response = EResponse.Ok,
                    Games = _games
                };
            }
        }

        /// <summary>
        /// Detection and the bulk add run synchronously; only the size refresh is handed to a
        /// background task, which is why the busy flag is cleared in that task's finally block on
        /// that path.
        /// </summary>
        private void SearchAndSaveNewGames()
        {
            _gameDetectionIsBusy = true;

            var detectGamesResponse = DetectGamesService.DetectAllGames();

            if (detectGamesResponse.Response != EResponse.Ok)
            {
                _gameDetectionIsBusy = false;
                return;
            }

            var detectedGames = detectGamesResponse.Games;

            AddGame(detectedGames);

            if (_games.Any())
            {
                TaskFactory.Start("UpdateGameSize", ThreadPriority.BelowNormal, () =>
                {
                    try
                    {
                    var gameSizes = new List<Dictionary<string, string>>();
                    var gameIds = new List<Dictionary<string, string>>();

                    // Works on a copy so the loop is not disturbed by other changes to the cache,
                    // sorted newest LastPlayed first so the ten-game limit keeps the most recent
                    // ones.
                    var games = new List<Game>(_games);

                    games.Sort((x, y) => DateTime.Compare(y.LastPlayed, x.LastPlayed));

                    // limit to 10 games, because this can take very long, if the user has many games
                    for (int i = 0; i < games.Count; i ++)
                    {
                        if(i >= 10)
                        {
                            break;
                        }

                        try
                        {
                            // UpdateGameSize already queues its own row update; the value is also
                            // collected for the bulk update. It can return a cached size measured
                            // within a day, or 0 for a missing folder, and that 0 is then written
                            // by the bulk update.
                            games[i].GameSize = UpdateGameSize(games[i]);

                            gameSizes.Add(new Dictionary<string, string>
                            {
                                { "GameSize", games[i].GameSize.ToString() }
                            });

                            gameIds.Add(new Dictionary<string, string>
                            {
                                { "Id", games[i].Id.ToString() }
                            });
                        }
                        catch(ArgumentOutOfRangeException)
                        {
                            //game was removed while iterating a copy of the games-list
                            Log.Info(LogModule.Core, "calculation of game sizes was stopped early, because a game was removed", false);
                            break;
                        }
                    }

                    // gameSizes and gameIds are paired by index: entry i sets GameSize on the row
                    // whose Id is entry i.
                    var result = DatabaseService.BulkUpdate(_tableName, gameSizes, gameIds);
                    
                    if (!result)
                    {
                        Log.Error(LogModule.Core, "could not bulkupdate GameSize in DB");
                    }
                    }
                    finally
                    {
                        _gameDetectionIsBusy = false;
                    }
                });
            }
            else
            {
                _gameDetectionIsBusy = false;
            }
        }

        /// <summary>
        /// Removes the game from the cache using List.Contains, so the match follows Game's
        /// equality, then deletes its row by Id regardless of whether it was cached; the delete
        /// result is not checked and Ok is returned.
        /// </summary>
        public DefaultResponse RemoveGame(Game game)
        {
            lock (_games)
            {
                if (game != null && _games.Contains(game))
                {
                    _games.Remove(game);
                }
            }

            DatabaseService.Delete(_tableName, new Dictionary<string, string>
            {
                {"Id", game.Id.ToString()},
            });

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Updates the table only; callers such as GetGames set IsFavorite on the cached object
        /// themselves.
        /// </summary>
        public DefaultResponse SetFavorite(GameSetFavoriteArgs args)
        {
            TaskFactory.Start("SetFavoriteInDB", () =>
            {
                var result = DatabaseService.Update(_tableName, new Dictionary<string, string>
                {
                    { "IsFavorite", TableHelper.FromBool(args.Value) }
                }, new Dictionary<string, string>
                {
                    { "Id", args.Id.ToString() }
                });

                if (!result)
                {
                    Log.Error(LogModule.Core, "could not update IsFavorite in DB");
                }
            });

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Writes only the UseRamDisk column by Id; the cached game is not changed here.
        /// </summary>
        public DefaultResponse SetUseRamDisk(GameSetUseRamDiskArgs args)
        {
            TaskFactory.Start("SetUseRamDiskInDB", () =>
            {
                var result = DatabaseService.Update(_tableName, new Dictionary<string, string>
                {
                    { "UseRamDisk", TableHelper.FromBool(args.Value) }
                }, new Dictionary<string, string>
                {
                    { "Id", args.Id.ToString() }
                });

                if (!result)
                {
                    Log.Error(LogModule.Core, "could not update UseRamDisk in DB");
                }
            });

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Writes the RAM disk path and availability together by Id; the cached game is not changed
        /// here.
        /// </summary>
        public DefaultResponse SetRamDisk(GameSetRamDiskArgs args)
        {
            TaskFactory.Start("SetRamDiskInDB", () =>
            {
                var dbItem = new Dictionary<string, string>
                {
                    { "PathRamDisk", args.PathRamDisk },
                    { "RamDiskAvailable", TableHelper.FromBool(args.RamDiskAvailable) },
                };

                var searchAttributes = new Dictionary<string, string>
                {
                    {"Id", args.Id.ToString()},
                };

                var result = DatabaseService.Update(_tableName, dbItem, searchAttributes);
                if (!result)
                {
                    Log.Error(LogModule.Core, "could not update RamDisk in DB");
                }
            });
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Writes the enum name of StartMode, which OnQueryGameItem parses back with Enum.Parse.
        /// </summary>
        public DefaultResponse SetStartGameMode(Game game)
        {
            TaskFactory.Start("SetGameModeInDB", () =>
            {
                var res = DatabaseService.Update(_tableName, new Dictionary<string, string>
                {
                    { "StartMode", game.StartMode.ToString() }
                }, new Dictionary<string, string>
                {
                    { "Id", game.Id.ToString() }
                });

                if (!res)
                {
                    Log.Error(LogModule.Core, "could not update StartMode in DB");
                }
            });

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Writes the LastPlayed value of the passed game; GetGames orders by this value when it
        /// picks default favorites.
        /// </summary>
        public DefaultResponse SetLastPlayed(Game game)
        {
            TaskFactory.Start("SetLastPlayedInDB", () =>
            {
                var result = DatabaseService.Update(_tableName, new Dictionary<string, string>
                {
                    { "LastPlayed", TableHelper.FromDateTime(game.LastPlayed) }
                }, new Dictionary<string, string>
                {
                    { "Id", game.Id.ToString() }
                });

                if (!result)
                {
                    Log.Error(LogModule.Core, "could not update LastPlayed in DB");
                }
            });

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// The one setter that updates the cached game before queuing the write; InvalidInput is
        /// returned when the id is not in the cache.
        /// </summary>
        public DefaultResponse SetOptimization(GameSetOptimizationArgs args)
        {
            // we have to make sure the game was initialized first
            var game = _games.Find(a => a.Id == args.Id);

            if (game == null)
            {
                return new DefaultResponse { Response = EResponse.InvalidInput };
            }

            game.IsOptimized = args.IsOptimized;
            game.LastOptimization = args.LastOptimization;

            TaskFactory.Start("SetOptimizationInDB", () =>
            {
                var result = DatabaseService.Update(_tableName, new Dictionary<string, string>
                {
                    { "LastOptimization", TableHelper.FromDateTime(args.LastOptimization) },
                    { "IsOptimized", TableHelper.FromBool(args.IsOptimized) }
                }, new Dictionary<string, string>
                {
                    { "Id", args.Id.ToString() }
                });

                if (!result)
                {
                    Log.Error(LogModule.Core, "could not update Optimization in DB");
                }
            });

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Selects with no search attributes and appends every row to the cache without clearing
        /// it, which is why callers only use it when the cache is empty. A malformed row throws
        /// from OnQueryGameItem.
        /// </summary>
        private void getGamesFromDB()
        {
            Log.Info(LogModule.Core, "GetGamesFromDB Execute", false);

            var results = DatabaseService.Select(_tableName, new Dictionary<string, string>());

            if(_games == null)
            {
                _games = new List<Game>();
            }

            lock (_games)
            {
                foreach (var item in results)
                {
                    var game = OnQueryGameItem(item);
                    _games.Add(game);

                }
            }
        }

        /// <summary>
        /// When several rows share the name, the last one returned wins; with no match the result
        /// is the Id of a fresh Game.
        /// </summary>
        private long getGameIdFromDB(Game game)
        {
            Log.Info(LogModule.Core, "GetGameIdFromDB Execute", false);

            var results = DatabaseService.Select(_tableName, new Dictionary<string, string>
            {
                { "Name", game.Name },
            });

            var returnItem = new Game();
            foreach (var item in results)
            {
               returnItem = OnQueryGameItem(item);
            }

            return returnItem.Id;
        }

        /// <summary>
        /// long.Parse, int.Parse and Enum.Parse throw on malformed column values; the boolean, date
        /// and nullable fields go through the matching TableHelper readers used by GetStructForDb.
        /// </summary>
        private Game OnQueryGameItem(DatabaseBackendExecuteResultItem item)
        {
            return new Game
            {
                Id = long.Parse(item["Id"]),
                PathIcon = item["PathIcon"],
                IsFavorite = TableHelper.ToBool(item["IsFavorite"]),
                LastPlayed = TableHelper.ToDateTime(item["LastPlayed"]),
                Name = item["Name"],
                ExecutablePath = item["ExecutablePath"],
                FolderPath = item["FolderPath"],
                Publisher = item["Publisher"],
                RamDiskAvailable = TableHelper.ToBool(item["RamDiskAvailable"]),
                PathRamDisk = item["PathRamDisk"],
                PathSaveGames = item["PathSaveGames"],
                GameSize = TableHelper.ToLong(item["GameSize"]),
                BackgroundPicture = item["UiConfig"],
                UseRamDisk = TableHelper.ToBool(item["UseRamDisk"]),
                StartMode = (Game.StartModes)Enum.Parse(typeof(Game.StartModes), item["StartMode"]),
                LauncherId = TableHelper.ToNullableLong(item["LauncherId"]),
                IsOptimized = TableHelper.ToBool(item["IsOptimized"]),
                LastOptimization = TableHelper.ToDateTime(item["LastOptimization"]),
                ExtraRamDiskSpace = long.Parse(item["ExtraRamDiskSpace"]),
                PercentMinFreeRam = int.Parse(item["PercentMinFreeRam"]),
                DisplayName = item["DisplayName"],
                SizeTimestamp = TableHelper.ToDateTime(item["SizeTimestamp"])
            };
        }

        /// <summary>
        /// Throws InvalidDataException at the first failing rule; a game that passes may get a new
        /// BackgroundPicture and has its paths normalised before it is returned.
        /// </summary>
        private Game validateGameData4DB(Game game)
        {
            Log.Info(LogModule.Core, String.Format("{0} {1}", game.FolderPath, game.Name), false);

            if (String.IsNullOrEmpty(game.Name))
            {
                   throw new InvalidDataException("Game Name has invalid Input");
            }

            // At least an executable path or a launcher id is needed; a LauncherId of 0 or null
            // counts as missing.
            if (game.ExecutablePath == "" && (game.LauncherId == 0 || game.LauncherId == null))
            {
                   throw new InvalidDataException("Game ExecutablePath and launcher Id is empty");
            }
			
			string installerDir;
            installerDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Installer");

            // An executable without a local extension, or one under the Windows Installer folder,
            // is accepted only when StartMode is Unknown and the path is not blank; e.g.
            // C:\Windows\Installer\a.exe with StartMode Unknown passes.
            if ((game.ExecutablePath != "" && !IsLocalGame(game)) || game.ExecutablePath.Contains(installerDir))
            {
                if (game.StartMode != Game.StartModes.Unknown || (game.StartMode == Game.StartModes.Unknown && String.IsNullOrWhiteSpace(game.ExecutablePath)))
                {
                    throw new InvalidDataException("Game ExecutablePath has invalid Input");
                }
            }

            if (game.RamDiskAvailable && game.PathRamDisk == "")
            {
                throw new InvalidDataException("Game RamDiskAvailable or RamDiskath have invalid Input");
            }

            if (game.FolderPath == "" || !_fileSystem.DirectoryExists(game.FolderPath))
            {
                throw new InvalidDataException("Game FolderPath has invalid Input");
            }

            // A RAM disk path that exists as a file must contain ".img"; a path that does not
            // exist is not checked.
            if (game.PathRamDisk != "" && _fileSystem.FileExists(game.PathRamDisk) && !game.PathRamDisk.Contains(".img"))
            {
                throw new InvalidDataException("Game PathRamDisk has invalid Input");
            }

            if (game.GameSize >= long.MaxValue)
            {
                throw new InvalidDataException("Game GameSize has invalid Input");
            }

            if (game.PathIcon == "" || (!game.PathIcon.Contains("pack://application")
                && !File.Exists(game.PathIcon)))
            {
                throw new InvalidDataException("Game PathIcon has invalid Input");
            }

            // getGamePicture returns an empty string, so a null or default.jpg background becomes
            // "".
            if (game.BackgroundPicture == null || game.BackgroundPicture.Contains("default.jpg"))
            {
                game.BackgroundPicture = getGamePicture(game);
            }

            // Forward slashes become backslashes and the folder loses trailing backslashes, e.g.
            // "C:/Games/X/" becomes "C:\Games\X".
            game.ExecutablePath = game.ExecutablePath.Replace('/', '\\');
            game.FolderPath = game.FolderPath.Replace('/', '\\').TrimEnd('\\');

            return game;
        }

        /// <summary>
        /// Case-insensitive suffix match, so "Game.EXE" counts as local.
        /// </summary>
        private bool IsLocalGame(Game game)
        {
            var executables = new[] { ".exe", ".lnk", ".bat", ".cmd", ".bfg" };
            return executables.Any(extension => game.ExecutablePath.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase));
        }

        private string getGamePicture(Game game)
        {            
            return String.Empty;
        }

        /// <summary>
        /// Collects distinct parent folders of the cached games, e.g. C:\Games\A and C:\Games\B
        /// both give C:\Games; a root folder such as C:\ has no parent and is used itself.
        /// </summary>
        public DirsResponse GetInstallLocations()
        {
            DirsResponse dirsResponse = new DirsResponse();

            var installPaths = new List<string>();

            if (_games == null || _games.Count == 0)
            {
                // Loads the cache without running detection.
                GetGames(false); //Sync Call to get the FolderPaths, to avoid showing the default folder
            }

            // iterate over games to find out in which folders the games are installed
            foreach (var game in _games)
            {
                string installedPath;
                var installedDirectory = Directory.GetParent(game.FolderPath);
                if (installedDirectory == null)
                {
                    installedPath = game.FolderPath;
                }
                else
                {
                    installedPath = installedDirectory.FullName; // use the parent directory, so only one path for multiple games is used.
                }

                if (!installPaths.Contains(installedPath))
                {
                    installPaths.Add(installedPath);
                }
            }

            dirsResponse.Dirs = installPaths;
            dirsResponse.Response = EResponse.Result;

            return dirsResponse;
        }
    }
}
