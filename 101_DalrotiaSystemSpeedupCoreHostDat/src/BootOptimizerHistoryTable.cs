using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// History of boot time measurements, one row per recorded boot.
    /// </summary>
    public class BootOptimizerHistoryTable : IDatabaseTableEx
    {
        public const string Name = "BootOptimizerHistory";

        /// <summary>
        /// Get the name of the DB table
        /// </summary>
        /// <returns>The name of the table</returns>
        public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Get the layout (table columns and their data types)
        /// </summary>
        /// <returns>The layout of the table</returns>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            // BootTime is a Long so large durations fit; Optimized records whether the boot
            // followed an optimization.
            return new Dictionary<object, DatabaseDataType>()
            {
                {BootOptimizerHistoryTableColumn.Id, DatabaseDataType.PrimaryKey},
                {BootOptimizerHistoryTableColumn.Date, DatabaseDataType.DateTime},
                {BootOptimizerHistoryTableColumn.BootTime, DatabaseDataType.Long},
                {BootOptimizerHistoryTableColumn.Optimized, DatabaseDataType.Bool},
                {BootOptimizerHistoryTableColumn.Reason, DatabaseDataType.Integer}
            };
        }

        /// <summary>
        /// Get the version of the DB table
        /// </summary>
        /// <returns>The version of the DB table</returns>
        public int Version()
        {
            // Version 3; AfterMigration acts only when coming from version 1.
            return 3;
        }

        /// <summary>
        /// Get indexes for the DB table
        /// </summary>
        /// <returns>The list of up indexing vectors (name, columns lit) that need to be created for the DB table</returns>
        public List<Tuple<string, List<string>>> Index()
        {
            // No indexes are created for this table.
            return null;
        }


        /// <summary>
        /// Check if the DB table can migrate from previous version to this one
        /// </summary>
        /// <param name="currentVersion">The current table version (before migration)</param>
        /// <returns>True if the migration is needed</returns>
        public bool CanMigrate(int currentVersion)
        {
            // Any stored version is accepted for migration.
            return true;
        }

        /// <summary>
        /// Callback executed after the creation of the table
        /// </summary>
        /// <param name="database">Object implementing the database interface</param>
        public void AfterCreation(IDatabaseService database)
        {
        }

        /// <summary>
        /// Callback executed after the migration step
        /// </summary>
        /// <param name="database">Object implementing the database interface</param>
        /// <param name="previousVersion">Version before migration process</param>
        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
            // Rows from version 1 had no Optimized column, so they are all set to 0, meaning not
            // optimized. Tables already at version 2 keep their values.
            if (previousVersion == 1)
            {
                // migrating from v1 to v2
                Dictionary<string, string> columns = new Dictionary<string, string>
                {
                    { BootOptimizerHistoryTableColumn.Optimized.ToString(), "0" }
                };

                // Empty conditions make the update apply to every row of the table.
                Dictionary<string, string> conditions = new Dictionary<string, string>();

                // update the db
                database.Update(Name, columns, conditions);
            }
        }
    }
}
