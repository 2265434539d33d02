/*
 * Maps the abstract DatabaseDataType of each table layout to SQL column definitions and converts
 * values to and from the strings stored in the database. GetColumns turns a layout into pairs of
 * column name and SQL definition through the private type mapping. The To and From methods handle
 * bool, int, long and DateTime text. ScanResultsTable names the table used for each kind of
 * cleaner scan result.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public static class TableHelper
    {
        public static readonly Dictionary<CleanerItemContent, string> ScanResultsTable = new Dictionary<CleanerItemContent, string>
                                                                                              {
                                                                                                  { CleanerItemContent.File, "CleanerFileItems" },
                                                                                                  { CleanerItemContent.Registry, "CleanerRegistryItems" },
                                                                                                  { CleanerItemContent.Database, "CleanerDatabaseItems" }
                                                                                              };

        public static Dictionary<string, string> GetColumns(IDatabaseTable table)
        {
            return GetColumns(table.Layout());
        }

        /// <summary>
        /// Column names come from ToString on each layout key, so enum members become their names;
        /// for example, CleanerStatisticsTableColumn.Key becomes "Key". Dictionary.Add throws if
        /// two keys give the same name. The mapping lookup throws KeyNotFoundException for a type
        /// missing from SQLDataTypeMapping.
        /// </summary>
        public static Dictionary<string, string> GetColumns(Dictionary<object, DatabaseDataType> layout)
        {
            var columns = new Dictionary<string, string>();
            foreach (var keyValuePair in layout)
            {
                columns.Add(keyValuePair.Key.ToString(), SQLDataTypeMapping[keyValuePair.Value]);
            }

            return columns;
        }
        
        /// <summary>
        /// Every column is NOT NULL, and all but the primary key have a default. Bool defaults to
        /// 1, so a row inserted without that column reads as true.
        /// </summary>
        private static readonly Dictionary<DatabaseDataType, string> SQLDataTypeMapping = new Dictionary<DatabaseDataType, string>
            {
                { DatabaseDataType.PrimaryKey, "INTEGER NOT NULL PRIMARY KEY" },
                { DatabaseDataType.Integer, "INTEGER NOT NULL DEFAULT 0" },
                { DatabaseDataType.Bool, "INTEGER NOT NULL DEFAULT 1" },
                { DatabaseDataType.String, "NVARCHAR NOT NULL DEFAULT ''" },
                { DatabaseDataType.DateTime, "DATETIME NOT NULL DEFAULT current_timestamp" },
                { DatabaseDataType.Long, "DECIMAL NOT NULL DEFAULT 0" },
            };

        public static bool ToBool(string value)
        {
            // Only the exact text "1" is true; "0", "true" and null are all false.
            return value == "1";
        }

        public static int ToInt(string value)
        {
            return Convert.ToInt32(value);
        }

        public static long ToLong(string value)
        {
            return Convert.ToInt64(value);
        }

        public static DateTime ToDateTime(string value)
        {
            DateTime dt;
            // Unparsable text yields DateTime.MinValue instead of an exception. Text written by
            // FromDateTime parses with an unspecified kind, which ToLocalTime treats as UTC, so
            // 12:30 UTC reads back as 14:30 in a UTC+2 zone.
            if (!DateTime.TryParse(value, out dt))
            {
                return DateTime.MinValue;
            }
            return dt.ToLocalTime();
        }

        public static string FromBool(bool value)
        {
            return value ? "1" : "0";
        }

        public static string FromDateTime(DateTime value)
        {
            // Stored as UTC without fractional seconds, so milliseconds are lost on a round trip.
            return value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string ToDataType(DatabaseDataType type)
        {
            return SQLDataTypeMapping[type];
        }
    }
}
