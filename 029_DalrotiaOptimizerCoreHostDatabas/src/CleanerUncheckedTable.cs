/*
 * Describes the CleanerUnchecked table of per-entry check state: an integer content type, a string
 * entry key, an integer source and a Checked flag held in a bool column. It is at version 5,
 * accepts migration only from stored version 5 or later, and does nothing after creation or
 * migration.
 */
using System.Collections.Generic;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public class CleanerUncheckedTable : IDatabaseTableEx
    {
        public const string Name = "CleanerUnchecked";

        public string GetName()
        {
            return Name;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
                       {
                           { CleanerUncheckedTableColumn.ContentType,  DatabaseDataType.Integer },
                           { CleanerUncheckedTableColumn.EntryKey,  DatabaseDataType.String },
                           { CleanerUncheckedTableColumn.Source,  DatabaseDataType.Integer},
                           { CleanerUncheckedTableColumn.Checked,  DatabaseDataType.Bool },
                       };
        }

        public int Version()
        {
            return 5;
        }

        public List<System.Tuple<string, List<string>>> Index()
        {
            return null;
        }

        /// <summary>
        /// True only when the stored version is 5 or higher; version 4 or older gives false.
        /// </summary>
        public bool CanMigrate(int currentVersion)
        {
            return currentVersion >= 5;
        }

        public void AfterCreation(IDatabaseService database)
        {
        }

        public void AfterMigration(IDatabaseService database, int previousVersion)
        {
        }
    }
}
