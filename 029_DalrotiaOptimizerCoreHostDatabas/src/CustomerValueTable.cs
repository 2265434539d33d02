/*
 * Describes the CustomerValue table, a key-value store of one string Key and one long Value per
 * row, at version 1 with no index. It implements the plain IDatabaseTable, so it has no creation
 * or migration hooks. Its Key and Value columns fit DbAccessHelper, which reads and writes rows by
 * key.
 */
using System.Collections.Generic;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public class CustomerValueTable : IDatabaseTable
    {
        public const string Name = "CustomerValue";

        public string GetName()
        {
            return Name;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           {CustomerValueTableColumn.Key, DatabaseDataType.String},
                           {CustomerValueTableColumn.Value, DatabaseDataType.Long},
                       };
        }

        public int Version()
        {
            return 1;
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
