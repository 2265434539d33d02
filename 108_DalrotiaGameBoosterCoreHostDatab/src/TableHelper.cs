/*
 * Converts table layouts into SQLite column definitions, and C# values to and from the strings
 * IDatabaseService stores. SQLDataTypeMapping feeds GetColumns, used for Create and Alter, and
 * ToDataType, used in TableCreator's column check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    public static class TableHelper
    {
        /// <summary>
        /// Every column is NOT NULL with a default, so a column added later still has a value in
        /// existing rows. Bool defaults to 1 (true), and Long is stored as DECIMAL.
        /// </summary>
        private static readonly Dictionary<DatabaseDataType, string> SQLDataTypeMapping =
            new Dictionary<DatabaseDataType, string>
            {
                {DatabaseDataType.PrimaryKey, "INTEGER NOT NULL PRIMARY KEY"},
                {DatabaseDataType.Integer, "INTEGER NOT NULL DEFAULT 0"},
                {DatabaseDataType.Bool, "INTEGER NOT NULL DEFAULT 1"},
                {DatabaseDataType.String, "NVARCHAR NOT NULL DEFAULT ''"},
                {DatabaseDataType.DateTime, "DATETIME NOT NULL DEFAULT '0001-01-01 00:00:00'"},
                {DatabaseDataType.Long, "DECIMAL NOT NULL DEFAULT 0"}
            };

        public static Dictionary<string, string> GetColumns(IDatabaseTable table)
        {
            return GetColumns(table.Layout());
        }

        /// <summary>
        /// Throws if a data type has no mapping entry, or if two layout keys give the same ToString
        /// name.
        /// </summary>
        public static Dictionary<string, string> GetColumns(Dictionary<object, DatabaseDataType> layout)
        {
            var columns = new Dictionary<string, string>();
            foreach (var entry in layout)
            {
                columns.Add(entry.Key.ToString(), SQLDataTypeMapping[entry.Value]);
            }
            return columns;
        }

        public static bool ToBool(string value)
        {
            // Only "1" is true; "0", "", "true" and anything else are false.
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

        /// <summary>
        /// "" stands for null, matching FromNullableLong. Any other text goes to Convert.ToInt64,
        /// which throws if it is not a number.
        /// </summary>
        public static long? ToNullableLong(string value)
        {
            if (value == "")
                return null;
            return Convert.ToInt64(value);
        }

        public static System.DateTime ToDateTime(string value)
        {
            System.DateTime time;
            // Unparseable text becomes DateTime.MinValue instead of throwing.
            if (!System.DateTime.TryParse(value, out time))
                return System.DateTime.MinValue;
            return time;
        }

        public static string FromBool(bool value)
        {
            return value ? "1" : "0";
        }

        public static string FromDateTime(System.DateTime value)
        {
            // Invariant culture keeps the format independent of the machine's locale, so
            // ToDateTime can parse it back.
            return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string FromLong(long gameSize)
        {
            return gameSize.ToString();
        }

        public static string FromNullableLong(long? steamId)
        {
            return steamId != null ? steamId.ToString() : "";
        }

        public static string ToDataType(DatabaseDataType type)
        {
            return SQLDataTypeMapping[type];
        }
    }
}
