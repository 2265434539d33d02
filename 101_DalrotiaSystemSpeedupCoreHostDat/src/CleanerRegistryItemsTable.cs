using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Table of registry findings from the cleaner, one row per key and value item.
    /// </summary>
    public class CleanerRegistryItemsTable : IDatabaseTable
    {
        public const string Name = "CleanerRegistryItems";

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
            // Key holds the registry key path and Item the value name under it; EntryKey ties the
            // row to the unchecked tables.
            return new Dictionary<object, DatabaseDataType>()
            {
                {CleanerRegistryItemsColumn.Id, DatabaseDataType.PrimaryKey},
                {CleanerRegistryItemsColumn.Backend, DatabaseDataType.String},
                {CleanerRegistryItemsColumn.RuleCategory, DatabaseDataType.String},
                {CleanerRegistryItemsColumn.RuleSubcategory, DatabaseDataType.String},
                {CleanerRegistryItemsColumn.RuleChecked, DatabaseDataType.Bool},
                {CleanerRegistryItemsColumn.UserChecked, DatabaseDataType.Bool},
                {CleanerRegistryItemsColumn.Key, DatabaseDataType.String},
                {CleanerRegistryItemsColumn.Item, DatabaseDataType.String},
                {CleanerRegistryItemsColumn.Warning, DatabaseDataType.String},
                {CleanerRegistryItemsColumn.EntryKey, DatabaseDataType.String},
                {CleanerRegistryItemsColumn.ModifiedTime, DatabaseDataType.DateTime}
            };
        }

        /// <summary>
        /// Get the version of the DB table
        /// </summary>
        /// <returns>The version of the DB table</returns>
        public int Version()
        {
            // Version 12 (ModifiedTime added) means this layout has changed many times; keep it in step with
            // CanMigrate below.
            return 12;
        }

        /// <summary>
        /// Check if the DB table can migrate from previous version to this one
        /// </summary>
        /// <param name="currentVersion">The current table version (before migration)</param>
        /// <returns>True if the migration is needed</returns>
        public bool CanMigrate(int currentVersion)
        {
            // Only a stored version of 11 or more counts as migratable; lower versions return
            // false.
            return currentVersion >= 11;
        }

        /// <summary>
        /// Get indexes for the DB table
        /// </summary>
        /// <returns>The list of up indexing vectors (name, columns lit) that need to be created for the DB table</returns>
        public List<Tuple<string, List<string>>> Index()
        {
            // Rules index serves category and subcategory grouping; EntryKey index serves matches
            // against the unchecked table.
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
