/*
 * Converts between abstract table layouts and SQLite. It maps each DatabaseDataType to a column
 * definition string and turns a layout into a name-to-definition dictionary for Create or Alter.
 * It also converts the string values the database service exchanges to and from bool, int, long
 * and DateTime. DateTimes are written as UTC text and read back as local time.
 */
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public static class TableHelper
    {
        public static readonly Dictionary<CleanerItemContent, string> ScanResultsTable = new Dictionary<CleanerItemContent, string>
        {
            { CleanerItemContent.Files   , "CleanerFileItems"      },
            { CleanerItemContent.Registry, "CleanerRegistryItems"  },
            { CleanerItemContent.Database, "CleanerDatabaseItems"  },
        };

        private static readonly Dictionary<DatabaseDataType, string> SQLDataTypeMapping = new Dictionary<DatabaseDataType, string>
        {
            { DatabaseDataType.PrimaryKey, "INTEGER NOT NULL PRIMARY KEY" },
            { DatabaseDataType.Integer   , "INTEGER NOT NULL DEFAULT 0"   },
            { DatabaseDataType.Bool      , "INTEGER NOT NULL DEFAULT 1"   },
            { DatabaseDataType.String    , "NVARCHAR NOT NULL DEFAULT ''" },
            { DatabaseDataType.DateTime  , "DATETIME NOT NULL DEFAULT current_timestamp"   },
            { DatabaseDataType.Long      , "DECIMAL NOT NULL DEFAULT 0"   }
        };

        public static Dictionary<string, string> GetColumns(IDatabaseTable table)
        {
            return GetColumns(table.Layout());
        }

        public static Dictionary<string, string> GetColumns(Dictionary<object, DatabaseDataType> layout)
        {
            var columns = new Dictionary<string, string>();

            foreach (var column in layout)
            {
                // Two keys with the same ToString throw ArgumentException, and a type absent from
                // the mapping throws KeyNotFoundException.
                columns.Add(column.Key.ToString(), SQLDataTypeMapping[column.Value]);
            }

            return columns;
        }

        public static bool ToBool(string value)
        {
            // Anything other than exactly "1" is false, including "true", "" and null.
            return value == "1";
        }

        public static int ToInt(string value)
        {
            // Convert.ToInt32 returns 0 for null but throws FormatException for "" or non-numeric
            // text.
            return Convert.ToInt32(value);
        }

        public static long ToLong(string value)
        {
            return Convert.ToInt64(value);
        }

        public static DateTime ToDateTime(string value)
        {
            // Unparseable text yields DateTime.MinValue instead of throwing.
            if (!DateTime.TryParse(value, out var result))
                return DateTime.MinValue;

            // Text without an offset parses with Kind Unspecified, which ToLocalTime treats as
            // UTC; this matches FromDateTime storing UTC.
            return result.ToLocalTime();
        }

        public static string FromBool(bool value)
        {
            return value ? "1" : "0";
        }

        public static string FromDateTime(DateTime value, bool precise = false)
        {
            // ToUniversalTime treats an Unspecified value as local time. The output keeps whole
            // seconds by default and milliseconds when precise is set.
            var universalTime = value.ToUniversalTime();

            return universalTime.ToString(precise ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss");
        }

        public static string ToDataType(DatabaseDataType type)
        {
            return SQLDataTypeMapping[type];
        }
    }
}
