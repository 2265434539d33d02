/*
 * Declares what a table definition gives TableCreator: a name, a schema version, a migration
 * check, a layout from column keys to abstract types, and optional indexes as (index name, column
 * list) pairs. IDatabaseTableEx adds hooks run after creation or migration.
 */
using System;
using System.Collections.Generic;

using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public enum DatabaseDataType
    {
        PrimaryKey,
        Integer,
        Bool,
        String,
        DateTime,
        Long
    }

    public interface IDatabaseTable
    {
        string GetName();

        int Version();

        bool CanMigrate(int currentVersion);

        Dictionary<object, DatabaseDataType> Layout();

        List<Tuple<string, List<string>>> Index();
    }

    public interface IDatabaseTableEx : IDatabaseTable
    {
        void AfterCreation(IDatabaseService database);

        void AfterMigration(IDatabaseService database, int previousVersion);
    }
}
