/*
 * Describes the CleanerUnchecked table to TableCreator: its name, a four-column layout keyed by
 * CleanerUncheckedTableColumn, schema version 5 and no indexes. On a version mismatch the creator
 * either adds missing columns in place or drops and rebuilds the table. Both hooks are empty.
 */
using System;
using System.Collections.Generic;

using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public enum CleanerUncheckedTableColumn
    {
        ContentType,
        EntryKey,
        Source,
        Checked
    }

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
                {CleanerUncheckedTableColumn.ContentType, DatabaseDataType.Integer},
                {CleanerUncheckedTableColumn.EntryKey, DatabaseDataType.String},
                {CleanerUncheckedTableColumn.Source, DatabaseDataType.Integer},
                {CleanerUncheckedTableColumn.Checked, DatabaseDataType.Bool},
            };
        }

        public int Version()
        {
            return 5;
        }

        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }

        /// <summary>
        /// Example: a stored version of 4 returns false here, so on a version mismatch TableCreator
        /// drops and recreates the table even if only one column is missing.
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
