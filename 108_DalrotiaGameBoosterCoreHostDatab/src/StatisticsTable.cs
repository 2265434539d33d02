/*
 * Declares a version 1 Statistics table with a string key column, a long value column and no
 * indexes. As a plain IDatabaseTable it gets no custom steps from TableCreator, and CanMigrate
 * always allows column-add migration.
 */
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    public class StatisticsTable : IDatabaseTable
    {
        public bool CanMigrate(int currentVersion)
        {
            return true;
        }

        public List<System.Tuple<string, List<string>>> Index()
        {
            return null;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
            {
                {StatisticsTableColumn.Key, DatabaseDataType.String},
                {StatisticsTableColumn.Value, DatabaseDataType.Long}
            };
        }

        public string Name()
        {
            return "Statistics";
        }

        public int Version()
        {
            return 1;
        }
    }
}
