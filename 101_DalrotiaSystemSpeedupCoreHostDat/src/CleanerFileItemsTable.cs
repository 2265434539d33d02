using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Table of file findings from the cleaner, one row per file or folder entry.
    /// </summary>
    public class CleanerFileItemsTable : IDatabaseTable
    {
        public const string Name = "CleanerFileItems";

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
            // FileSize and ItemsCount are stored as Long so totals beyond the Integer range fit.
            return new Dictionary<object, DatabaseDataType>()
            {
                {CleanerFileItemsColumn.Id, DatabaseDataType.PrimaryKey},
                {CleanerFileItemsColumn.Backend, DatabaseDataType.String},
                {CleanerFileItemsColumn.RuleCategory, DatabaseDataType.String},
                {CleanerFileItemsColumn.RuleSubcategory, DatabaseDataType.String},
                {CleanerFileItemsColumn.RuleChecked, DatabaseDataType.Bool},
                {CleanerFileItemsColumn.UserChecked, DatabaseDataType.Bool},
                {CleanerFileItemsColumn.Path, DatabaseDataType.String},
                {CleanerFileItemsColumn.FileName, DatabaseDataType.String},
                {CleanerFileItemsColumn.FileSize, DatabaseDataType.Long},
                {CleanerFileItemsColumn.Attributes, DatabaseDataType.Integer},
                {CleanerFileItemsColumn.ItemsCount, DatabaseDataType.Long},
                {CleanerFileItemsColumn.Warning, DatabaseDataType.String},
                {CleanerFileItemsColumn.EntryKey, DatabaseDataType.String},
                {CleanerFileItemsColumn.ModifiedTime, DatabaseDataType.DateTime}
            };
        }

        /// <summary>
        /// Get the version of the DB table
        /// </summary>
        /// <returns>The version of the DB table</returns>
        public int Version()
        {
            // Raise this when the layout changes so the migration check sees the new version.
            return 4;
        }

        /// <summary>
        /// Check if the DB table can migrate from previous version to this one
        /// </summary>
        /// <param name="currentVersion">The current table version (before migration)</param>
        /// <returns>True if the migration is needed</returns>
        public bool CanMigrate(int currentVersion)
        {
            // Only a stored version of 3 or more counts as migratable; older stored versions
            // return false.
            return currentVersion >= 3;
        }

        /// <summary>
        /// Get indexes for the DB table
        /// </summary>
        /// <returns>The list of up indexing vectors (name, columns lit) that need to be created for the DB table</returns>
        public List<Tuple<string, List<string>>> Index()
        {
            // The FileSize and Path indexes serve lookups and sorting by size or location over
            // what can be many rows; the rule and entry key indexes match the other cleaner item
            // tables.
            return new List<Tuple<string, List<string>>>()
            {
                new Tuple<string, List<string>>(this.GetType().Name + "RulesIndex",
                    new List<string>()
                    {
                        CleanerFileItemsColumn.RuleCategory.ToString(),
                        CleanerFileItemsColumn.RuleSubcategory.ToString()
                    }),
                new Tuple<string, List<string>>(this.GetType().Name + "EntryKeyIndex",
                    new List<string>()
                    {
                        CleanerFileItemsColumn.EntryKey.ToString()
                    }),
                new Tuple<string, List<string>>(this.GetType().Name + "FileSizeIndex",
                    new List<string>()
                    {
                        CleanerFileItemsColumn.FileSize.ToString()
                    }),
                new Tuple<string, List<string>>(this.GetType().Name + "PathIndex",
                    new List<string>()
                    {
                        CleanerFileItemsColumn.Path.ToString()
                    })
            };
        }
    }
}
