using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Totals per rule category and subcategory kept from the last scan, so counts can be shown
    /// without scanning again.
    /// </summary>
    public class CleanerItemsCacheTable : IDatabaseTableEx
    {
        public const string Name = "CleanerItemsCache";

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
            return 5;
        }

        /// <summary>
        /// Get the layout (table columns and their data types)
        /// </summary>
        /// <returns>The layout of the table</returns>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            // This table has no primary key column; rows are found by category and subcategory.
            return new Dictionary<object, DatabaseDataType>()
            {
                { CleanerItemsCacheTableColumn.RuleCategory, DatabaseDataType.String },
                { CleanerItemsCacheTableColumn.RuleSubcategory, DatabaseDataType.String },
                { CleanerItemsCacheTableColumn.Checked, DatabaseDataType.Bool },
                { CleanerItemsCacheTableColumn.TotalItems, DatabaseDataType.Long },
                { CleanerItemsCacheTableColumn.TotalSize, DatabaseDataType.Long },
                { CleanerItemsCacheTableColumn.CheckedItems, DatabaseDataType.Long },
                { CleanerItemsCacheTableColumn.CheckedSize, DatabaseDataType.Long },
                { CleanerItemsCacheTableColumn.DefaultChecked, DatabaseDataType.Bool },
                { CleanerItemsCacheTableColumn.Warning, DatabaseDataType.String }, 
                { CleanerItemsCacheTableColumn.Backend, DatabaseDataType.String }
            };
        }

        /// <summary>
        /// Get indexes for the DB table
        /// </summary>
        /// <returns>The list of up indexing vectors (name, columns lit) that need to be created for the DB table</returns>
        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }

        /// <summary>
        /// Check if the DB table can migrate from previous version to this one
        /// </summary>
        /// <param name="currentVersion">The current table version (before migration)</param>
        /// <returns>True if the migration is needed</returns>
        public bool CanMigrate(int currentVersion)
        {
            // A stored version below 4 is not migrated; CanMigrate returns false for it.
            if (currentVersion < 4)
            {
                return false;
            }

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

        }
    }
}
