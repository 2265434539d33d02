using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Startup entries saved for restore points; rows belong to a RestoreSnapshots row through
    /// SnapshotId.
    /// </summary>
    public class BootRestoreItemsTable : IDatabaseTableEx
    {
        public const string Name = "BootRestoreItems";

        /// <summary>
        /// Get the layout (table columns and their data types)
        /// </summary>
        /// <returns>The layout of the table</returns>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            // NewState and PreviousState hold both sides of a change, so a restore can put
            // PreviousState back.
            return new Dictionary<object, DatabaseDataType>()
            {
                {BootRestoreItemsTableColumn.Id, DatabaseDataType.PrimaryKey},
                {BootRestoreItemsTableColumn.SnapshotId, DatabaseDataType.Integer},
                {BootRestoreItemsTableColumn.Kind, DatabaseDataType.Integer},
                {BootRestoreItemsTableColumn.TargetFile, DatabaseDataType.String},
                {BootRestoreItemsTableColumn.TargetIcon, DatabaseDataType.String},
                {BootRestoreItemsTableColumn.TargetArgs, DatabaseDataType.String},
                {BootRestoreItemsTableColumn.UserName, DatabaseDataType.String},
                {BootRestoreItemsTableColumn.NewState, DatabaseDataType.Integer},
                {BootRestoreItemsTableColumn.PreviousState, DatabaseDataType.Integer},
                {BootRestoreItemsTableColumn.SystemEntry, DatabaseDataType.String},
                {BootRestoreItemsTableColumn.SystemPath, DatabaseDataType.String},
                {BootRestoreItemsTableColumn.SystemRestore, DatabaseDataType.String},
                {BootRestoreItemsTableColumn.SystemAttributes, DatabaseDataType.Integer},
                {BootRestoreItemsTableColumn.Title, DatabaseDataType.String},
                {BootStoreItemsTableColumn.InitiallyValid, DatabaseDataType.Bool}
            };
        }

        /// <summary>
        /// Get indexes for the DB table
        /// </summary>
        /// <returns>The list of up indexing vectors (name, columns lit) that need to be created for the DB table</returns>
        public List<Tuple<string, List<string>>> Index()
        {
            // Restores read every row of one snapshot, so SnapshotId is indexed.
            return new List<Tuple<string, List<string>>>()
            {
                new Tuple<string, List<string>>(this.GetType().Name + "SnapshotIndex", new List<string>
                {
                    BootRestoreItemsTableColumn.SnapshotId.ToString()
                })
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
        /// Get the version of the DB table
        /// </summary>
        /// <returns>The version of the DB table</returns>
        public int Version()
        {
            // No data step runs on migration, so columns added in later versions are left empty on
            // old rows.
            return 3;
        }
    }
}
