/*
 * Describes a table that records, per drive, when it was last defragmented, with an integer
 * primary key. It is at schema version 1, and CanMigrate always returns true. On a version
 * mismatch, TableCreator therefore adds missing columns in place. It rebuilds the table only when
 * the stored table has a column this layout lacks.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public enum DefragmenterStatisticsTableColumn
    {
        Id,
        Drive,
        LastDefragmentation
    }

    public class DefragmenterStatisticsTable : IDatabaseTable
    {
        public const string Name = "DefragmenterStatisticsTable";

        public string GetName()
        {
            return Name;
        }

        public int Version()
        {
            return 1;
        }

        public bool CanMigrate(int currentVersion)
        {
            return true;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
            {
                {DefragmenterStatisticsTableColumn.Id, DatabaseDataType.PrimaryKey},
                {DefragmenterStatisticsTableColumn.Drive, DatabaseDataType.String},
                {DefragmenterStatisticsTableColumn.LastDefragmentation, DatabaseDataType.DateTime}
            };
        }

        public List<Tuple<string, List<string>>> Index()
        {
            return null;
        }
    }
}
