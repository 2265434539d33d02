/*
 * Defines the StartupGuardItems table: an integer primary key plus name, type, state, location, a
 * managed flag and user, at schema version 1 with no indexes. Because CanMigrate always returns
 * true, a version bump rebuilds the table only when it has a column this layout no longer lists.
 * Otherwise missing columns are added in place.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public enum StartupGuardItemsTableColumn
    {
        Id,
        Name,
        Type,
        State,
        Location,
        Managed,
        User,
    }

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
                {StartupGuardItemsTableColumn.Id, DatabaseDataType.PrimaryKey},
                {StartupGuardItemsTableColumn.Name, DatabaseDataType.String},
                {StartupGuardItemsTableColumn.Type, DatabaseDataType.String},
                {StartupGuardItemsTableColumn.State, DatabaseDataType.Integer},
                {StartupGuardItemsTableColumn.Location, DatabaseDataType.String},
                {StartupGuardItemsTableColumn.Managed, DatabaseDataType.Bool},
                {StartupGuardItemsTableColumn.User, DatabaseDataType.String}
			};
        }

        public int Version()
        {
            return 1;
        }

        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }

        public bool CanMigrate(int currentVersion)
        {
            return true;
        }
    }
}
