/*
 * Treats a table with Key and Value columns as a store of named long counters on top of
 * IDatabaseService. Writes are upserts: each write first selects on Key, then updates or inserts.
 * Increment builds on Read and Write, treating an absent key as 0. Read parses the Value of the
 * first matching row with Convert.ToInt64.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public static class DbAccessHelper
    {
        public static void WriteLongValue(IDatabaseService databaseService, string table, string key, long value)
        {
            var findCriteria = new Dictionary<string, string> { { "Key", key } };
            var values = new Dictionary<string, string> { { "Key", key }, { "Value", value.ToString() } };

            if (databaseService.Select(table, findCriteria).Any())
            {
                databaseService.Update(table, values, findCriteria);
            }
            else
            {
                databaseService.Insert(table, values);
            }
        }

        public static void IncrementLongValue(IDatabaseService databaseService, string table, string key, long addValue)
        {
            // Example: with the key absent, adding 5 writes 0 + 5 = 5 through Insert; with 5
            // already stored, it writes 10 through Update.
            if (!ReadLongValue(databaseService, table, key, out var currentValue))
                currentValue = 0;

            WriteLongValue(databaseService, table, key, currentValue + addValue);
        }

        public static bool ReadLongValue(IDatabaseService databaseService, string table, string valueName, out long value)
        {
            var findCriteria = new Dictionary<string, string> { { "Key", valueName } };

            var results = databaseService.Select(table, findCriteria);

            if (results.Any())
            {
                value = Convert.ToInt64(results[0]["Value"]);
                return true;
            }

            // -1 is only a placeholder, since a stored value could also be -1; callers must check
            // the returned bool instead.
            value = -1;
            return false;
        }

        public static bool DeleteValue(IDatabaseService databaseService, string table, string valueName)
        {
            var findCriteria = new Dictionary<string, string> { { "Key", valueName } };

            // Removes every row whose Key matches and returns whatever the service's Delete
            // reports.
            return databaseService.Delete(table, findCriteria);
        }
    }
}
