/*
 * Describes the FileSystemChanges table of recorded file changes: an id, an integer change kind,
 * the full file name and the previous full file name. It is at version 4 and accepts migration
 * only from version 3 onward. An upgrade from exactly 3 empties the table and resets the
 * JunkFullScanPerformed entry in CleanerStatistics to 0.
 */
using System.Collections.Generic;
using Dalrotia.Optimizer.Infrastructure.Database;
using System;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public class FileSystemChangesTable : IDatabaseTableEx
    {
        public const string Name = "FileSystemChanges";

        public string GetName()
        {
            return Name;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           { FileSystemChangesTableColumn.Id,  DatabaseDataType.PrimaryKey },
                           { FileSystemChangesTableColumn.Change,  DatabaseDataType.Integer },
                           { FileSystemChangesTableColumn.FullFileName,  DatabaseDataType.String },
                           { FileSystemChangesTableColumn.FullOldFileName,  DatabaseDataType.String },
                       };
        }

        public int Version()
        {
            return 4;
        }

        public List<System.Tuple<string, List<string>>> Index()
        {
            return null;
        }

        public bool CanMigrate(int currentVersion)
        {
            // Stored versions 1 and 2 give false; 3 and 4 give true.
            return currentVersion >= 3;
        }

        public void AfterCreation(IDatabaseService database)
        {
        }

        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
            // Only an upgrade from exactly 3 does this; from 4 nothing changes. Clear removes
            // every row. The cleaner statistics flag is written through WriteLongValue, which
            // inserts it if it is absent.
            if (previousVersion == 3)
            {
                database.Clear(Name);
                DbAccessHelper.WriteLongValue(database, CleanerStatisticsTable.Name, "JunkFullScanPerformed", 0);
            }
        }
    }
}
