using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Startup entries found on the system, with their original and optimized states so changes can
    /// be undone.
    /// </summary>
    public class BootStoreItemsTable : IDatabaseTableEx
    {
        public const string Name = "BootStoreItems";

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
            // Version 7; CanMigrate and AfterMigration below depend on the version values.
            return 7;
        }

        /// <summary>
        /// Check if the DB table can migrate from previous version to this one
        /// </summary>
        /// <param name="currentVersion">The current table version (before migration)</param>
        /// <returns>True if the migration is needed</returns>
        public bool CanMigrate(int currentVersion)
        {
            // A stored version 1 table is not migrated; CanMigrate returns false for it, and
            // versions 2 and up are accepted.
            return currentVersion > 1;
        }

        /// <summary>
        /// Get the layout (table columns and their data types)
        /// </summary>
        /// <returns>The layout of the table</returns>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            // OriginalState and OptimizedState keep both sides of a change; SystemEntry,
            // SystemPath and SystemRestore keep what is needed to put the entry back.
            return new Dictionary<object, DatabaseDataType>()
            {
                {BootStoreItemsTableColumn.Id, DatabaseDataType.PrimaryKey},
                {BootStoreItemsTableColumn.Store, DatabaseDataType.Integer},
                {BootStoreItemsTableColumn.Kind, DatabaseDataType.Integer},
                {BootStoreItemsTableColumn.Title, DatabaseDataType.String},
                {BootStoreItemsTableColumn.Publisher, DatabaseDataType.String},
                {BootStoreItemsTableColumn.IsNew, DatabaseDataType.Bool},
                {BootStoreItemsTableColumn.IsSystem, DatabaseDataType.Bool},
                {BootStoreItemsTableColumn.IsValid, DatabaseDataType.Bool},
                {BootStoreItemsTableColumn.OriginalState, DatabaseDataType.Integer},
                {BootStoreItemsTableColumn.OptimizedState, DatabaseDataType.Integer},
                {BootStoreItemsTableColumn.UserName, DatabaseDataType.String},
                {BootStoreItemsTableColumn.TargetFile, DatabaseDataType.String},
                {BootStoreItemsTableColumn.TargetIcon, DatabaseDataType.String},
                {BootStoreItemsTableColumn.TargetArgs, DatabaseDataType.String},
                {BootStoreItemsTableColumn.SystemEntry, DatabaseDataType.String},
                {BootStoreItemsTableColumn.SystemPath, DatabaseDataType.String},
                {BootStoreItemsTableColumn.SystemRestore, DatabaseDataType.String},
                {BootStoreItemsTableColumn.SystemAttributes, DatabaseDataType.Integer},
                {BootStoreItemsTableColumn.Key, DatabaseDataType.String},
                {BootStoreItemsTableColumn.IsChanged, DatabaseDataType.Bool},
                {BootStoreItemsTableColumn.IsChecked, DatabaseDataType.Bool},
                {BootStoreItemsTableColumn.InitiallyValid, DatabaseDataType.Bool},
                {BootStoreItemsTableColumn.Description, DatabaseDataType.String}
            };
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
            // reset the IsChanged flag because it appeared only in later versions
            if (previousVersion <= 3)
            {
                // Setting IsChanged to 0 gives rows from before the column existed a defined value
                // instead of an empty one.
                Dictionary<string, string> columns = new Dictionary<string, string>
                {
                    {BootStoreItemsTableColumn.IsChanged.ToString(), "0"}
                };

                // Empty conditions make the reset apply to every row.
                Dictionary<string, string> conditions = new Dictionary<string, string>();

                // update the db
                database.Update(Name, columns, conditions);
            }
        }
    }
}
