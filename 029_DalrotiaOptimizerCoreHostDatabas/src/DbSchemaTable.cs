/*
 * Describes the DbSchema table, which holds one row per table with its Name and stored Version.
 * CleanerStatisticsTable writes its own version into this table after migrating and finds its row
 * by the Name column.
 */
using System.Collections.Generic;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public class DbSchemaTable : IDatabaseTable
    {
        public const string Name = "DbSchema";

        public string GetName()
        {
            return Name;
        }

        public int Version()
        {
            // can not track dbSchema migrations, will be also the latest version of the db 
            return -1;
        }

        /// <summary>
        /// These are the columns CleanerStatisticsTable addresses as DbSchemaTableColumn.Name and
        /// DbSchemaTableColumn.Version when it updates its row.
        /// </summary>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           {DbSchemaTableColumn.Name, DatabaseDataType.String},
                           {DbSchemaTableColumn.Version, DatabaseDataType.Integer},
                       };
        }

        public List<System.Tuple<string, List<string>>> Index()
        {
            return null;
        }

        public bool CanMigrate(int currentVersion)
        {
            // can migrate from any version
            return true;
        }
    }
}
