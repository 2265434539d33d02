/*
 * Treats a table as a key-value store with Key and Value columns, such as the Statistics table,
 * and sends every value as text. A write is an upsert: a select decides between update and insert.
 * An increment reads the current value through ReadLongValue, then writes the sum.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves

namespace Dalrotia.PrivacyPal.Core.Database
{
	public static class DbAccessHelper
	{
		public static void WriteLongValue(IDatabaseService databaseService, string table, string key, long value)
		{
			Dictionary<string, string> where = new Dictionary<string, string>
			{
				{"Key", key}
			};
			
			Dictionary<string, string> data = new Dictionary<string, string>
			{
				{"Key", key},
				{"Value", value.ToString()}
			};

			if (databaseService.Select(table, where).Any())
			{
				databaseService.Update(table, data, where);
			}
			else
			{
				databaseService.Insert(table, data);
			}

		}

		public static void IncrementLongValue(IDatabaseService databaseService, string table, string key, long addValue)
		{
			long value;
			// A missing key counts as zero. With no row and addValue 5 the row becomes 5; with a
			// stored 7 it becomes 12.
			if (!ReadLongValue(databaseService,table, key, out value))
				value = 0;
			WriteLongValue(databaseService, table, key, value + addValue);
		}

		public static bool ReadLongValue(IDatabaseService databaseService, string table, string valueName, out long value)
		{
			Dictionary<string, string> where = new Dictionary<string, string>
			{
				{"Key", valueName}
			};

			DatabaseBackendExecuteResults result = databaseService.Select(table, where);
			if (result.Any())
			{
				// Only the first matching row is read, and its Value text must parse as a long or
				// Convert throws.
				value = System.Convert.ToInt64(result[0]["Value"]);
				return true;
			}
			else
			{
				// A stored -1 reads the same as a miss, so callers should check the return value.
				value = -1;
				return false;
			}
		}

		public static bool DeleteValue(IDatabaseService databaseService, string table, string valueName)
		{
			Dictionary<string, string> where = new Dictionary<string, string>
			{
				{"Key", valueName}
			};

			return databaseService.Delete(table, where);
		}
	}
}
