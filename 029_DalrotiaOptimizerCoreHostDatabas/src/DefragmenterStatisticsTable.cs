/*
 * Describes the DefragmenterStatisticsTable table, one row per drive with an integer primary key,
 * a drive string and a LastDefragmentation date. It is at version 1, accepts migration from any
 * stored version and requests no index.
 */
using System.Collections.Generic;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public class DefragmenterStatisticsTable : IDatabaseTable
    {
        public const string Name = "DefragmenterStatisticsTable";

        public string GetName()
        {
            return Name;
        }

        public int Version()
        {
            return 1;
        }

        public bool CanMigrate(int currentVersion)
        {
            return true;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           { DefragmenterStatisticsTableColumn.Id, DatabaseDataType.PrimaryKey },
                           { DefragmenterStatisticsTableColumn.Drive,  DatabaseDataType.String},
                           { DefragmenterStatisticsTableColumn.LastDefragmentation,  DatabaseDataType.DateTime},
                       };
        }

        public List<System.Tuple<string, List<string>>> Index()
        {
            return null;
        }
    }
}
