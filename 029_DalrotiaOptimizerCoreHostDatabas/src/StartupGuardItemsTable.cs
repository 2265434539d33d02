/*
 * Describes the StartupGuardItems table, one row per startup item with an id, name, type, integer
 * state, location, managed flag and user. It is at version 1, accepts migration from any stored
 * version and requests no index.
 */
using System.Collections.Generic;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public class StartupGuardItemsTable : IDatabaseTable
    {
        public const string Name = "StartupGuardItems";

        public string GetName()
        {
            return Name;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           { StartupGuardItemsTableColumn.Id, DatabaseDataType.PrimaryKey },
                           { StartupGuardItemsTableColumn.Name, DatabaseDataType.String },
                           { StartupGuardItemsTableColumn.Type, DatabaseDataType.String },
                           { StartupGuardItemsTableColumn.State, DatabaseDataType.Integer},
                           { StartupGuardItemsTableColumn.Location, DatabaseDataType.String},
                           { StartupGuardItemsTableColumn.Managed, DatabaseDataType.Bool},
                           { StartupGuardItemsTableColumn.User, DatabaseDataType.String},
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
            return true;
        }
    }
}
