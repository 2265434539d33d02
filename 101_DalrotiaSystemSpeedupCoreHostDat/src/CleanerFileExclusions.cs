using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Represents the table used to keep file exclusions for cleaner.
    /// </summary>
    public class CleanerFileExclusions : IDatabaseTable
    {
        /// <summary>
        /// Name of the table that lists file locations the cleaner must skip.
        /// </summary>
        public const string Name = "CleanerFileExclusions";

        /// <summary>
        /// Gets the layout (table columns and their data types).
        /// </summary>
        /// <returns>The layout of the table.</returns>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            // Location holds the excluded path and ExcludedAt when it was added.
            return new Dictionary<object, DatabaseDataType>()
            {
                {CleanerFileExclusionsColumn.Id, DatabaseDataType.PrimaryKey},
                {CleanerFileExclusionsColumn.Location, DatabaseDataType.String},
                {CleanerFileExclusionsColumn.ExcludedAt, DatabaseDataType.DateTime},
            };
        }

        /// <summary>
        /// Gets the name of the DB table.
        /// </summary>
        /// <returns>The name of the table.</returns>
        public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Gets the version of the DB table.
        /// </summary>
        /// <returns>The version of the DB table.</returns>
        public int Version()
        {
            // Raise together with the check in CanMigrate.
            return 2;
        }

        /// <summary>
        /// Checks if the DB table can migrate from previous version to this one.
        /// </summary>
        /// <param name="currentVersion">The current table version (before migration).</param>
        /// <returns>True if the migration is needed.</returns>
        public bool CanMigrate(int currentVersion)
        {
            // Only a stored version of 2 or more counts as migratable; older stored versions
            // return false.
            return currentVersion >= 2;
        }

        /// <summary>
        /// Gets indexes for the DB table.
        /// </summary>
        /// <returns>The list of up indexing vectors (name, columns lit) that need to be created for the DB table.</returns>
        public List<Tuple<string, List<string>>> Index()
        {
            // No indexes are created for this table.
            return null;
        }
    }
}
