using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Used for user benefits reports
    /// </summary>
    public class UserBenefitsTable : IDatabaseTable
    {
        /// <summary>
        /// Table of benefit entries, one row per event; Type selects the kind and Value its amount.
        /// </summary>
        public const string Name = "UserBenefits";

        /// <summary>
        /// Get the layout (table columns and their data types)
        /// </summary>
        /// <returns>The layout of the table</returns>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>()
            {
                {UserBenefitsColumn.Id, DatabaseDataType.PrimaryKey},
                {UserBenefitsColumn.Type, DatabaseDataType.Integer}, // type of benefit
                {UserBenefitsColumn.Value, DatabaseDataType.Long}, // value of the benefit
                {UserBenefitsColumn.Date, DatabaseDataType.DateTime} // date of the benefit
            };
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
            return 1;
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
        /// Get indexes for the DB table
        /// </summary>
        /// <returns>The list of up indexing vectors (name, columns lit) that need to be created for the DB table</returns>
        public List<Tuple<string, List<string>>> Index()
        {
            // No indexes are created for this table.
            return null;
        }
    }
}
