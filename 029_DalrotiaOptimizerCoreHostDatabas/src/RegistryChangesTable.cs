/*
 * Describes the RegistryChanges table of recorded registry changes. Each row holds an integer
 * primary key, the registry key name, the value name and an integer change kind. It is at version
 * 1, accepts migration from any stored version and requests no index. As a plain IDatabaseTable,
 * it has no creation or migration hooks.
 */
using System.Collections.Generic;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public class RegistryChangesTable : IDatabaseTable
    {
        public const string Name = "RegistryChanges";

        public string GetName()
        {
            return Name;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           { RegistryChangesTableColumn.Id, DatabaseDataType.PrimaryKey },
                           { RegistryChangesTableColumn.KeyName,DatabaseDataType.String},
                           { RegistryChangesTableColumn.ValueName,DatabaseDataType.String},
                           { RegistryChangesTableColumn.Change, DatabaseDataType.Integer},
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
