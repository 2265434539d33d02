/*
 * Stores long integers under string keys in any table that has Key and Value columns, going
 * through IDatabaseService for every read and write. WriteLongValue does an upsert by selecting
 * first. IncrementLongValue is built on ReadLongValue and WriteLongValue, and DeleteValue removes
 * a key's rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    public static class DbAccessHelper
    {
        /// <summary>
        /// The upsert takes two calls: a Select on Key decides between Update and Insert, so an
        /// existing key keeps its row instead of gaining a second one.
        /// </summary>
        public static void WriteLongValue(IDatabaseService databaseService, string table, string key, long value)
        {
            var where = new Dictionary<string, string> {{"Key", key}};
            var data = new Dictionary<string, string> {{"Key", key}, {"Value", value.ToString()}};

            if (databaseService.Select(table, where).Any())
            {
                databaseService.Update(table, data, where);
                return;
            }

            databaseService.Insert(table, data);
        }

        public static void IncrementLongValue(IDatabaseService databaseService, string table, string key, long addValue)
        {
            long currentValue;
            // A missing key counts as 0, not as the -1 that ReadLongValue reports, so incrementing
            // an absent key by 5 writes 5.
            if (!ReadLongValue(databaseService, table, key, out currentValue))
                currentValue = 0;

            WriteLongValue(databaseService, table, key, currentValue + addValue);
        }

        public static bool ReadLongValue(IDatabaseService databaseService, string table, string valueName, out long value)
        {
            var where = new Dictionary<string, string> {{"Key", valueName}};
            var result = databaseService.Select(table, where);

            // Only the first matching row is read; false with -1 marks a missing key.
            if (result.Any())
            {
                value = Convert.ToInt64(result[0]["Value"]);
                return true;
            }

            value = -1;
            return false;
        }

        public static bool DeleteValue(IDatabaseService databaseService, string table, string valueName)
        {
            var where = new Dictionary<string, string> {{"Key", valueName}};
            return databaseService.Delete(table, where);
        }
    }
}
