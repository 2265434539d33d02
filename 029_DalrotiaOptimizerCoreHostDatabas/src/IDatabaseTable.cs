/*
 * Contract a table definition fulfils: its name, schema version, a check whether it can migrate
 * from a given older version, its column layout and its index list. IDatabaseTableEx adds hooks
 * that receive the database service after creation or after migration.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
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
