using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Table of database-type cleaner findings, one row per finding, keyed by rule category and
    /// subcategory.
    /// </summary>
    public class CleanerDatabaseItemsTable : IDatabaseTable
    {
        public const string Name = "CleanerDatabaseItems";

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
            // Each key is a column enum value; its name becomes the column name, so renaming an
            // enum member changes the stored schema.
            return new Dictionary<object, DatabaseDataType>()
            {
                {CleanerDatabaseItemsColumn.Id, DatabaseDataType.PrimaryKey},
                {CleanerDatabaseItemsColumn.Backend, DatabaseDataType.String},
                {CleanerDatabaseItemsColumn.RuleCategory, DatabaseDataType.String},
                {CleanerDatabaseItemsColumn.RuleSubcategory, DatabaseDataType.String},
                {CleanerDatabaseItemsColumn.RuleChecked, DatabaseDataType.Bool},
                {CleanerDatabaseItemsColumn.UserChecked, DatabaseDataType.Bool},
                {CleanerDatabaseItemsColumn.Database, DatabaseDataType.String},
                {CleanerDatabaseItemsColumn.Value, DatabaseDataType.String},
                {CleanerDatabaseItemsColumn.Query, DatabaseDataType.String},
                {CleanerDatabaseItemsColumn.Format, DatabaseDataType.Integer},
                {CleanerDatabaseItemsColumn.Flags, DatabaseDataType.Integer},
                {CleanerDatabaseItemsColumn.FileSize, DatabaseDataType.Long},
                {CleanerDatabaseItemsColumn.Warning, DatabaseDataType.String},
                {CleanerDatabaseItemsColumn.EntryKey, DatabaseDataType.String},
                {CleanerDatabaseItemsColumn.ModifiedTime, DatabaseDataType.DateTime}
            };
        }

        /// <summary>
        /// Get the version of the DB table
        /// </summary>
        /// <returns>The version of the DB table</returns>
        public int Version()
        {
            // Raise this when the layout changes so the migration check runs against the stored
            // version.
            return 3;
        }

        /// <summary>
        /// Check if the DB table can migrate from previous version to this one
        /// </summary>
        /// <param name="currentVersion">The current table version (before migration)</param>
        /// <returns>True if the migration is needed</returns>
        public bool CanMigrate(int currentVersion)
        {
            // Only a stored version of 2 or more counts as migratable; a lower stored version
            // returns false.
            return currentVersion >= 2;
        }

        /// <summary>
        /// Get indexes for the DB table
        /// </summary>
        /// <returns>The list of up indexing vectors (name, columns lit) that need to be created for the DB table</returns>
        public List<Tuple<string, List<string>>> Index()
        {
            // Index names are built from the class name, so renaming the class changes the index
            // names.
            return new List<Tuple<string, List<string>>>()
            {
                new Tuple<string, List<string>>(this.GetType().Name + "RulesIndex",
                    new List<string>()
                    {
                        CleanerRegistryItemsColumn.RuleCategory.ToString(),
                        CleanerRegistryItemsColumn.RuleSubcategory.ToString()
                    }),
                new Tuple<string, List<string>>(this.GetType().Name + "EntryKeyIndex",
                    new List<string>()
                    {
                        CleanerRegistryItemsColumn.EntryKey.ToString()
                    })
            };
        }
    }
}
