/*
 * Describes the schema bookkeeping table: a string Name column and an integer Version column, with
 * no indexes and migration allowed from any version.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    /// <summary>
    /// Description of the database schema table.
    /// </summary>
    /// <seealso cref="Dalrotia.GameBooster.Core.Host.Database.IDatabaseTable" />
    public class DbSchemaTable : IDatabaseTable
    {
        /// <see cref="IDatabaseTable.Name"/>
        public string Name()
        {
            return "DbSchema";
        }

        /// <see cref="IDatabaseTable.Version"/>
        public int Version()
        {
            // Fixed at -1, whatever the layout.
            return -1;
        }

        /// <see cref="IDatabaseTable.Layout"/>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>()
            {
                { DbSchemaTableColumn.Name, DatabaseDataType.String },
                { DbSchemaTableColumn.Version, DatabaseDataType.Integer }
            };
        }

        /// <see cref="IDatabaseTable.Index"/>
        public List<Tuple<string, List<string>>> Index()
        {
            // null stands for no index definitions for this table.
            return null;
        }

        /// <see cref="IDatabaseTable.CanMigrate"/>
        public bool CanMigrate(int currentVersion)
        {
            // Accepts every current version without checking it.
            return true;
        }
    }
}
