/*
 * Defines the Games table: its name, a 22-column layout keyed by GamesTableColumn values, no
 * indexes, and schema version 6. CanMigrate refuses migration only from version 1. AfterMigration
 * repairs existing rows by version step: below 4 it copies Name into DisplayName, and below 5 it
 * reads all rows back, drops duplicates with GameComparer and rewrites the table. The steps run in
 * order, so a database coming from version 3 gets DisplayName filled before the rebuild reads it.
 * All work goes through the IDatabaseService passed in, as whole-table reads and bulk writes.
 */
namespace Dalrotia.GameBooster.Core.Host.Database
{
    using Dalrotia.GameBooster.Core.Contracts;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Description of the games table.
    /// </summary>
    /// <seealso cref="Dalrotia.GameBooster.Core.Host.Database.IDatabaseTable" />
    public class GamesTable : IDatabaseTableEx
	{
		/// <summary>
		/// Name of the table
		/// </summary>
		public const string DbName = "Games";

        /// <see cref="IDatabaseTable.Layout"/>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            // Id is the primary-key column; SizeTimestamp, the last one, is neither read nor
            // written by AfterMigration.
            return new Dictionary<object, DatabaseDataType>
                       {
                           { GamesTableColumn.Id, DatabaseDataType.PrimaryKey},
                           { GamesTableColumn.Name, DatabaseDataType.String },
                           { GamesTableColumn.Publisher, DatabaseDataType.String },
                           { GamesTableColumn.FolderPath, DatabaseDataType.String },
                           { GamesTableColumn.ExecutablePath, DatabaseDataType.String },
                           { GamesTableColumn.GameSize, DatabaseDataType.Long },
                           { GamesTableColumn.LastPlayed, DatabaseDataType.DateTime },
                           { GamesTableColumn.PathSaveGames, DatabaseDataType.String },
                           { GamesTableColumn.PathIcon, DatabaseDataType.String },
                           { GamesTableColumn.UiConfig, DatabaseDataType.String },
                           { GamesTableColumn.PathRamDisk, DatabaseDataType.String },
                           { GamesTableColumn.UseRamDisk, DatabaseDataType.Bool},
                           { GamesTableColumn.IsFavorite, DatabaseDataType.Bool },
                           { GamesTableColumn.RamDiskAvailable, DatabaseDataType.Bool },
                           { GamesTableColumn.StartMode,  DatabaseDataType.String },
                           { GamesTableColumn.LauncherId,  DatabaseDataType.Long},
                           { GamesTableColumn.IsOptimized,  DatabaseDataType.Bool},
                           { GamesTableColumn.LastOptimization,  DatabaseDataType.DateTime},
                           { GamesTableColumn.ExtraRamDiskSpace, DatabaseDataType.Long},
                           { GamesTableColumn.PercentMinFreeRam, DatabaseDataType.Integer},
                           { GamesTableColumn.DisplayName, DatabaseDataType.String},
                           { GamesTableColumn.SizeTimestamp, DatabaseDataType.DateTime},
                       };
        }

        /// <see cref="IDatabaseTableEx.AfterCreation"/>
        public void AfterCreation(IDatabaseService database)
        {
        }


        /// <see cref="IDatabaseTableEx.AfterMigration"/>
        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
            // Fills DisplayName for databases older than version 4.
            if (previousVersion < 4)
            {
                // Reads the rows with an empty filter dictionary, then builds one update per row.
                var selectResult = database.Select(this.Name(), new Dictionary<string, string>());

                List<Dictionary<string, string>> updateData = new List<Dictionary<string, string>>();
                List<Dictionary<string, string>> dataWhere = new List<Dictionary<string, string>>();

                //Setze den DisplayName auf den Wert der Name Spalte
                foreach (var entry in selectResult)
                {
                    // Keys here are literal strings, not GamesTableColumn values; data and where
                    // rows are added in pairs, so index i of each list belongs to the same game.
                    updateData.Add(new Dictionary<string, string> { { "DisplayName", entry["Name"] } });
                    dataWhere.Add(new Dictionary<string, string> { { "Id", entry["Id"] } });
                }
                // One bulk call updates each row by Id; with no rows, BulkUpdate returns false
                // without running any SQL.
                database.BulkUpdate(this.Name(), updateData, dataWhere);
            }

            // Rebuild step for databases older than version 5; it reads the table again, so it
            // sees the DisplayName values written above.
            if (previousVersion < 5)
            {
                var selectResult = database.Select(this.Name(), new Dictionary<string, string>());

                // GameComparer decides which rows count as the same game; HashSet.Add ignores a
                // game that matches one already added, so the first row read wins.
                HashSet<global::Dalrotia.GameBooster.Core.Contracts.Game> games = new HashSet<global::Dalrotia.GameBooster.Core.Contracts.Game>(new GameComparer());

                foreach (var entry in selectResult)
                {
                    games.Add(new global::Dalrotia.GameBooster.Core.Contracts.Game
                    {
                        // Id, ExtraRamDiskSpace and PercentMinFreeRam go through long.Parse or
                        // int.Parse, and StartMode through Enum.Parse, so those columns must hold
                        // valid text; the rest use TableHelper converters, and UiConfig maps to
                        // BackgroundPicture.
                        Id = long.Parse(entry["Id"]),
                        PathIcon = entry["PathIcon"],
                        IsFavorite = TableHelper.ToBool(entry["IsFavorite"]),
                        LastPlayed = TableHelper.ToDateTime(entry["LastPlayed"]),
                        Name = entry["Name"],
                        ExecutablePath = entry["ExecutablePath"],
                        FolderPath = entry["FolderPath"],
                        Publisher = entry["Publisher"],
                        RamDiskAvailable = TableHelper.ToBool(entry["RamDiskAvailable"]),
                        PathRamDisk = entry["PathRamDisk"],
                        PathSaveGames = entry["PathSaveGames"],
                        GameSize = TableHelper.ToLong(entry["GameSize"]),
                        BackgroundPicture = entry["UiConfig"],
                        UseRamDisk = TableHelper.ToBool(entry["UseRamDisk"]),
                        StartMode = (Game.StartModes)Enum.Parse(typeof(Game.StartModes), entry["StartMode"]),
                        LauncherId = TableHelper.ToNullableLong(entry["LauncherId"]),
                        IsOptimized = TableHelper.ToBool(entry["IsOptimized"]),
                        LastOptimization = TableHelper.ToDateTime(entry["LastOptimization"]),
                        ExtraRamDiskSpace = long.Parse(entry["ExtraRamDiskSpace"]),
                        PercentMinFreeRam = int.Parse(entry["PercentMinFreeRam"]),
                        DisplayName = entry["DisplayName"],
                    });
                }
                // Empties the table before re-inserting the kept games; rows are not restored here
                // if the insert that follows fails.
                database.Clear(this.Name());

                // One dictionary per kept game, in the HashSet's enumeration order.
                List<Dictionary<string, string>> insertDate = new List<Dictionary<string, string>>();

                foreach (var game in games)
                {
                    // Id and SizeTimestamp are left out, so the old ids are not carried over.
                    // BackgroundPicture goes back into UiConfig, and values are turned back into
                    // text by the TableHelper From methods.
                    insertDate.Add(new Dictionary<string, string> {
                           { GamesTableColumn.Name.ToString(), game.Name},
                           { GamesTableColumn.Publisher.ToString(), game.Publisher},
                           { GamesTableColumn.ExecutablePath.ToString(), game.ExecutablePath},
                           { GamesTableColumn.FolderPath.ToString(), game.FolderPath},
                           { GamesTableColumn.GameSize.ToString(), TableHelper.FromLong(game.GameSize)},
                           { GamesTableColumn.LastPlayed.ToString(), TableHelper.FromDateTime(game.LastPlayed) },
                           { GamesTableColumn.PathSaveGames.ToString(), game.PathSaveGames},
                           { GamesTableColumn.PathIcon.ToString(), game.PathIcon},
                           { GamesTableColumn.UiConfig.ToString(), game.BackgroundPicture},
                           { GamesTableColumn.PathRamDisk.ToString(), game.PathRamDisk},
                           { GamesTableColumn.UseRamDisk.ToString(), TableHelper.FromBool(game.UseRamDisk)},
                           { GamesTableColumn.IsFavorite.ToString(), TableHelper.FromBool(game.IsFavorite)},
                           { GamesTableColumn.RamDiskAvailable.ToString(), TableHelper.FromBool(game.RamDiskAvailable)},
                           { GamesTableColumn.StartMode.ToString(), game.StartMode.ToString()},
                           { GamesTableColumn.LauncherId.ToString(), TableHelper.FromNullableLong(game.LauncherId)},
                           { GamesTableColumn.IsOptimized.ToString(), TableHelper.FromBool(game.IsOptimized) },
                           { GamesTableColumn.LastOptimization.ToString(), TableHelper.FromDateTime(game.LastOptimization) },
                           { GamesTableColumn.ExtraRamDiskSpace.ToString(), game.ExtraRamDiskSpace.ToString()},
                           { GamesTableColumn.PercentMinFreeRam.ToString(), game.PercentMinFreeRam.ToString()},
                           { GamesTableColumn.DisplayName.ToString(), game.DisplayName},
                       });
                }
                // If no games were read, BulkInsert returns false at once and the table stays
                // empty.
                database.BulkInsert(Name(), insertDate);
            }
        }

        /// <see cref="IDatabaseTable.CanMigrate"/>
        public bool CanMigrate(int currentVersion)
        {
            //Wir wollen von Version 1 (nicht existent) nicht auf deine Spalten-Migration, sondern das ganze WIPEN!
            if (currentVersion == 1)
                return false;

            // Every version other than 1 is reported as migratable, including 6 and above.
            return true;
        }

        /// <see cref="IDatabaseTable.Index"/>
        public List<Tuple<string, List<string>>> Index()
        {
            // null means this table defines no indexes.
            return null;
        }

        /// <see cref="IDatabaseTable.Name"/>
        public string Name()
        {
            // Same value as the DbName constant.
            return DbName;
        }

        /// <see cref="IDatabaseTable.Version"/>
        public int Version()
        {
            // Compared with previousVersion in AfterMigration, which only has steps for versions
            // below 4 and below 5.
            return 6;
        }
    }
}
