/*
 * Reads and writes single long values in key-value tables whose columns are named Key and Value,
 * one row per key. ReadLongValue finds the first row for a key and WriteLongValue updates or
 * inserts it. IncrementLongValue combines the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Database
{
    public static class DbAccessHelper
    {
        public static void WriteLongValue(IDatabaseService databaseService, string table, string key, long value)
        {
            var selectColumns = new Dictionary<string, string> { { "Key", key } };
            var updateColumns = new Dictionary<string, string> { { "Key", key }, { "Value", value.ToString() } };

            // Works as an upsert: if any row has this key, its Value is replaced (Key is set to
            // the same text), otherwise a new row is inserted.
            var testResult = databaseService.Select(table, selectColumns);
            if (testResult.Any())
            {
                databaseService.Update(table, updateColumns, selectColumns);
            }
            else
            {
                databaseService.Insert(table, updateColumns);
            }
        }

        public static void IncrementLongValue(IDatabaseService databaseService, string table, string key, long addValue)
        {
            long value;

            // A missing key counts as 0 rather than the -1 that ReadLongValue returns. Example: a
            // missing key plus 5 writes 5; a stored 3 plus 5 writes 8.
            if (!ReadLongValue(databaseService, table, key, out value))
            {
                value = 0;
            }

            WriteLongValue(databaseService, table, key, value + addValue);
        }

        public static bool ReadLongValue(IDatabaseService databaseService, string table, string valueName, out long value)
        {
            var selectColumns = new Dictionary<string, string> { { "Key", valueName } };
            var testResult = databaseService.Select(table, selectColumns);
            if (testResult.Any())
            {
                // Only the first matching row is used. Convert.ToInt64 throws if the stored text
                // is not a whole number.
                value = Convert.ToInt64(testResult[0]["Value"]);
                return true;
            }

            // -1 marks a missing key, so callers either check the return value or treat -1 as
            // absent.
            value = -1L;
            return false;
        }

        public static bool DeleteValue(IDatabaseService databaseService, string table, string valueName)
        {
            var deleteColumns = new Dictionary<string, string> { { "Key", valueName } };
            return databaseService.Delete(table, deleteColumns);
        }
    }
}
