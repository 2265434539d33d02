/*
 * Describes the registry restore items table to the database service: its name, version 1, six
 * columns keyed by an Id primary key, and one index on SnapshotId. Rows are grouped by snapshot
 * through SnapshotId, and both the creation and the migration callbacks leave the data untouched.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public class RegistryRestoreItemsTable : IDatabaseTableEx
    {
        public const string Name = "RegistryRestoreItems";	
        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>()
            {
                {RegistryRestoreItemsTableColumn.Id, DatabaseDataType.PrimaryKey},
                {RegistryRestoreItemsTableColumn.SnapshotId, DatabaseDataType.Integer},
                {RegistryRestoreItemsTableColumn.Key, DatabaseDataType.String},
                {RegistryRestoreItemsTableColumn.Item, DatabaseDataType.String},
                {RegistryRestoreItemsTableColumn.ValueKind, DatabaseDataType.Integer},
                {RegistryRestoreItemsTableColumn.Value, DatabaseDataType.String}
            };
        }

        public List<Tuple<string, List<string>>> Index()
        {
            // The index name is built from the runtime type name, giving
            // "RegistryRestoreItemsTableSnapshotIndex" here; a subclass would get a different
            // name.
            return new List<Tuple<string, List<string>>>()
            {
                new Tuple<string, List<string>>(this.GetType().Name + "SnapshotIndex", new List<string>
                {
                    RegistryRestoreItemsTableColumn.SnapshotId.ToString()
                })
            };
        }

        public void AfterCreation(IDatabaseService database)
        {
        }

        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
            // nothing to do here
        }

        public bool CanMigrate(int currentVersion)
        {
            // Accepts migration from any stored version, and no rows are rewritten afterwards.
            return true;
        }

        public string GetName()
        {
            return Name;
        }

        public int Version()
        {
            // AfterMigration has no steps for particular versions.
            return 1;
        }
    }
}
