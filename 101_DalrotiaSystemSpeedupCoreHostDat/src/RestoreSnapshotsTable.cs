using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Restore points; registry and boot restore rows refer to these rows through SnapshotId.
    /// </summary>
    public class RestoreSnapshotsTable : IDatabaseTableEx
    {
        public const string Name = "RestoreSnapshots";

	    /// <summary>
        /// Get the layout (table columns and their data types)
        /// </summary>
        /// <returns>The layout of the table</returns>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            // Restorable marks whether the snapshot can still be applied; RestoreType and Origin
            // are integer codes.
            return new Dictionary<object, DatabaseDataType>()
            {
                { RestoreSnapshotsTableColumn.Id, DatabaseDataType.PrimaryKey },
                { RestoreSnapshotsTableColumn.CreationTime, DatabaseDataType.DateTime },
                { RestoreSnapshotsTableColumn.Restorable, DatabaseDataType.Bool },
                { RestoreSnapshotsTableColumn.UserName, DatabaseDataType.String },
                { RestoreSnapshotsTableColumn.RestoreType, DatabaseDataType.Integer },
                { RestoreSnapshotsTableColumn.Origin, DatabaseDataType.Integer }
            };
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
            // Version 1 rows have no RestoreType, so they are set to 0.
            if (previousVersion == 1)
            {
                // migrating from v1 to v2
                Dictionary<string, string> columns = new Dictionary<string, string>
                {
                    { RestoreSnapshotsTableColumn.RestoreType.ToString(), "0" }
                };

                // Empty conditions make the update apply to every row.
                Dictionary<string, string> conditions = new Dictionary<string, string>();

                // update the db
                database.Update(Name, columns, conditions);
            }

            // Both version 1 and version 2 tables get Origin set to 0. From version 1 both blocks
            // run in turn; from version 2 only this one runs.
            if (previousVersion < 3)
            {
                Dictionary<string, string> columns = new Dictionary<string, string>
                {
                    { RestoreSnapshotsTableColumn.Origin.ToString(), "0" }
                };

                // Empty conditions make the update apply to every row.
                Dictionary<string, string> conditions = new Dictionary<string, string>();

                // update the db
                database.Update(Name, columns, conditions);
            }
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
        /// Get the name of the DB table
        /// </summary>
        /// <returns>The name of the table</returns>
        public string GetName()
        {
            return Name;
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
        /// Get the version of the DB table
        /// </summary>
        /// <returns>The version of the DB table</returns>
        public int Version()
        {
            return 3;
        }
    }
}
