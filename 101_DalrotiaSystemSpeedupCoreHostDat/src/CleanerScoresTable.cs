/*
 * Describes the CleanerScores table schema: a string key column and a long value column, keyed by
 * CleanerScoresTableColumn members, at schema version 1, with no index list and migration allowed
 * from any version.
 */
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database 
{
    public class CleanerScoresTable : IDatabaseTable
    {
        public string GetName() { return "CleanerScores"; }

        /// <summary>
        /// Keys are enum members rather than strings, so adding a column means adding an enum
        /// member too.
        /// </summary>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            var cols = new Dictionary<object, DatabaseDataType>();

            cols.Add(CleanerScoresTableColumn.Key, DatabaseDataType.String);
            cols.Add(CleanerScoresTableColumn.Value, DatabaseDataType.Long);

            return cols;
        }

        public int Version() { return 1; }

        public List<Tuple<string, List<string>>> Index() { return null; }

        /// <summary>
        /// Returns true whatever currentVersion is passed.
        /// </summary>
        public bool CanMigrate(int currentVersion) { return true; }
    }

    public enum CleanerScoresTableColumn
    {
        Key,
        Value
    }
}
