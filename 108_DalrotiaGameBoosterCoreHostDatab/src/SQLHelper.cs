/*
 * Builds pieces of parameterized SQL from column-to-value dictionaries and extracts the matching
 * parameter values. A value that starts with "!" is raw SQL: the rest of the string is pasted into
 * the statement and left out of the parameter list. Every other value gets a placeholder @0, @1
 * and so on. Builders and extractors enumerate the same dictionary in the same order and skip the
 * same entries, which keeps the nth placeholder aligned with the nth extracted value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    public static class SQLHelper
    {
        private const string PrepTag = "@";
        private const string CustomSqlTag = "!";

        public static Tuple<string, string> PrepareInsertStatement(Dictionary<string, string> data)
        {
            var columns = "";
            var placeHolders = "";

            var i = 0;
            var paramIndex = 0;
            foreach (var element in data)
            {
                columns += element.Key;
                if (element.Value.StartsWith(CustomSqlTag))
                    placeHolders += element.Value.Substring(1);
                else
                    placeHolders += PrepTag + paramIndex++;

                // i counts every entry, raw or not, so a comma goes between each pair and never
                // after the last one.
                i++;
                if (i < data.Count)
                {
                    columns += ",";
                    placeHolders += ",";
                }
            }

            return new Tuple<string, string>(columns, placeHolders);
        }

        public static string CreateSetStatement(Dictionary<string, string> data)
        {
            var result = "";

            var i = 0;
            var paramIndex = 0;
            foreach (var element in data)
            {
                if (element.Value.StartsWith(CustomSqlTag))
                {
                    result += element.Key + "=" + element.Value.Substring(1);
                }
                else
                {
                    result += element.Key + "=" + PrepTag + paramIndex;
                    paramIndex++;
                }

                i++;
                if (i < data.Count)
                    result += ",";
            }

            return result;
        }

        /// <summary>
        /// Counts the entries that get a placeholder, which are exactly the ones ExtractValues
        /// returns.
        /// </summary>
        public static int CountPreparedStatements(Dictionary<string, string> data)
        {
            return data.Count(item => !item.Value.StartsWith(CustomSqlTag));
        }

        /// <summary>
        /// Joins Key=Value pairs with AND, using no placeholders and no raw-tag handling, so each
        /// value must already be an SQL expression such as a column name.
        /// </summary>
        public static string CreateOnStatement(Dictionary<string, string> data)
        {
            var result = "";

            var i = 0;
            foreach (var element in data)
            {
                result += element.Key + "=" + element.Value;
                i++;

                if (i < data.Count)
                    result += " AND ";
            }

            return result;
        }

        public static string CreateWhereStatement(Dictionary<string, string> where, int startIndex)
        {
            var result = "";

            if (where.Any())
            {
                result += " WHERE ";

                var i = 0;
                var paramIndex = 0;
                foreach (var element in where)
                {
                    if (element.Value.StartsWith(CustomSqlTag))
                    {
                        result += element.Key + "" + element.Value.Substring(1);
                    }
                    else
                    {
                        result += element.Key + "=" + PrepTag + (paramIndex + startIndex);
                        paramIndex++;
                    }

                    i++;
                    if (i < where.Count)
                        result += " AND ";
                }
            }

            return result;
        }

        /// <summary>
        /// Joins name and type pairs for a column definition; for example, {Id:"INTEGER"} gives "Id
        /// INTEGER".
        /// </summary>
        public static string CreateColumnsStatement(Dictionary<string, string> columns)
        {
            var result = "";

            var i = 0;
            foreach (var element in columns)
            {
                result += element.Key + " " + element.Value;
                i++;

                if (i < columns.Count)
                    result += ",";
            }

            return result;
        }

        public static string CreateColumnsStatement(List<string> columns)
        {
            var result = "";

            var i = 0;
            foreach (var column in columns)
            {
                result += column;
                i++;

                if (i < columns.Count)
                    result += ",";
            }

            return result;
        }

        /// <summary>
        /// Returns the values in enumeration order with raw entries dropped, matching the
        /// placeholders built from the same dictionary.
        /// </summary>
        public static List<string> ExtractValues(Dictionary<string, string> data)
        {
            var result = new List<string>();

            foreach (var element in data)
            {
                if (element.Value.StartsWith(CustomSqlTag))
                    continue;
                result.Add(element.Value);
            }

            return result;
        }

        /// <summary>
        /// Builds one parameter list per row, each made the way ExtractValues makes one.
        /// </summary>
        public static List<List<string>> ExtractBulkValues(List<Dictionary<string, string>> data)
        {
            var result = new List<List<string>>();

            foreach (var singleDataSet in data)
            {
                var queryParameters = new List<string>();
                foreach (var element in singleDataSet)
                {
                    if (element.Value.StartsWith(CustomSqlTag))
                        continue;
                    queryParameters.Add(element.Value);
                }
                result.Add(queryParameters);
            }

            return result;
        }

        /// <summary>
        /// Merges several row lists side by side. data[0] sets how many rows there are, and row j
        /// then gets the prepared values of data[i][j] from each later list i in turn. Extra
        /// entries in a later list are ignored, and a shorter list leaves the remaining rows
        /// without its values.
        /// </summary>
        public static List<List<string>> ExtractBulkValues(List<List<Dictionary<string, string>>> data)
        {
            var result = new List<List<string>>();

            if (data.Any())
            {
                foreach (var singleDataSet in data[0])
                {
                    var queryParameters = new List<string>();
                    foreach (var element in singleDataSet)
                    {
                        if (element.Value.StartsWith(CustomSqlTag))
                            continue;
                        queryParameters.Add(element.Value);
                    }
                    result.Add(queryParameters);
                }

                for (var i = 1; i < data.Count; i++)
                {
                    var j = 0;
                    foreach (var singleDataSet in data[i])
                    {
                        if (j >= result.Count)
                            break;

                        var queryParameters = result[j++];
                        foreach (var element in singleDataSet)
                        {
                            if (element.Value.StartsWith(CustomSqlTag))
                                continue;
                            queryParameters.Add(element.Value);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Appends every value of data2[i] to row i from data1, without the raw-tag check that
        /// data1 gets. The loop stops once data2 runs out, so later rows keep only their data1
        /// values.
        /// </summary>
        public static List<List<string>> ExtractBulkValues(List<Dictionary<string, string>> data1,
            List<Dictionary<string, string>> data2)
        {
            var result = ExtractBulkValues(data1);

            var i = 0;
            foreach (var singleDataSet in result)
            {
                foreach (var element in data2[i])
                {
                    singleDataSet.Add(element.Value);
                }
                i++;

                if (i >= data2.Count)
                    break;
            }

            return result;
        }
    }
}
