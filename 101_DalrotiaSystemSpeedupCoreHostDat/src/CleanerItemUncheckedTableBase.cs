using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Shared layout for the tables that store the EntryKey of each finding the user unchecked;
    /// derived classes set only the name.
    /// </summary>
    public class CleanerItemUncheckedTableBase : IDatabaseTable
    {
        /// <summary>
        /// Table name
        /// </summary>
        protected string Name = "";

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
            // Only EntryKey is stored, with no primary key; the same key may be added more than
            // once.
            return new Dictionary<object, DatabaseDataType>()
            {
                {CleanerItemUncheckedTableColumn.EntryKey, DatabaseDataType.String}
            };
        }

        /// <summary>
        /// Get the version of the DB table
        /// </summary>
        /// <returns>The version of the DB table</returns>
        public int Version()
        {
            // All three unchecked tables share this version, so a change here migrates them all.
            return 1;
        }

        /// <summary>
        /// Get indexes for the DB table
        /// </summary>
        /// <returns>The list of up indexing vectors (name, columns lit) that need to be created for the DB table</returns>
        public List<Tuple<string, List<string>>> Index()
        {
            // Index name uses the runtime type name, so each derived table gets its own index
            // name.
            return new List<Tuple<string, List<string>>>()
            {
                new Tuple<string, List<string>>(
                    this.GetType().Name + "Index",
                    new List<string>()
                    {
                        CleanerItemUncheckedTableColumn.EntryKey.ToString()
                    })
            };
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
    }
}
