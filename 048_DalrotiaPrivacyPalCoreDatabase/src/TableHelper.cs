/*
 * Translates between the abstract layout and SQL. GetColumns turns a layout into
 * column-name-to-declaration pairs, naming each column by its key's ToString, so enum members give
 * the column names. The To and From methods convert stored text to .NET values and back.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public static class TableHelper
	{
		/// <summary>
		/// Every type is NOT NULL with a default, so an omitted column still gets a value; Bool
		/// defaults to 1, that is true.
		/// </summary>
		private static readonly Dictionary<DatabaseDataType, string> SQLDataTypeMapping = new Dictionary<DatabaseDataType, string>
		{
			{ DatabaseDataType.PrimaryKey, "INTEGER NOT NULL PRIMARY KEY" },
			{ DatabaseDataType.Integer, "INTEGER NOT NULL DEFAULT 0"},
			{ DatabaseDataType.Bool, "INTEGER NOT NULL DEFAULT 1" },
			{ DatabaseDataType.String, "NVARCHAR NOT NULL DEFAULT ''" },
			{ DatabaseDataType.DateTime, "DATETIME NOT NULL DEFAULT current_timestamp" },
			{ DatabaseDataType.Long, "DECIMAL NOT NULL DEFAULT 0" }
		};

		public static Dictionary<string, string> GetColumns(IDatabaseTable table)
		{
			return TableHelper.GetColumns(table.Layout());
		}

		public static Dictionary<string, string> GetColumns(Dictionary<object, DatabaseDataType> layout)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (var kvp in layout)
			{
				// Two keys with the same text, even from different enums, throw ArgumentException
				// here.
				result.Add(kvp.Key.ToString(), SQLDataTypeMapping[kvp.Value]);
			}
			return result;
		}

		public static bool ToBool(this string value)
		{
			// Only the exact text "1" is true; "true" or "0" give false.
			return value == "1";
		}

		public static int ToInt(this string value, int defaultValue = 0)
		{
			try
			{
				// Blank, non-numeric or out-of-range text gives defaultValue: "abc" or
				// "99999999999" through ToInt both give 0.
				return string.IsNullOrWhiteSpace(value) ? defaultValue : Convert.ToInt32(value);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public static long ToLong(this string value, long defaultValue = 0)
		{
			try
			{
				return string.IsNullOrWhiteSpace(value) ? defaultValue : Convert.ToInt64(value);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public static DateTime ToDateTime(this string value)
		{
			DateTime result;
			// Unparsable text gives DateTime.MinValue. Parsed text has no zone, so ToLocalTime
			// treats it as UTC, matching FromDateTime.
			if (!DateTime.TryParse(value, out result))
			{
				return DateTime.MinValue;
			}
			return result.ToLocalTime();
		}

		public static string FromBool(bool value)
		{
			return value ? "1" : "0";
		}

		public static string FromDateTime(this DateTime value)
		{
			return value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}

		public static string ToDataType(DatabaseDataType type)
		{
			return TableHelper.SQLDataTypeMapping[type];
		}
	}
}
