/*
 * Builds fragments of SQL text from column-to-value dictionaries and pulls out the matching
 * argument lists for prepared statements. A value starting with "!" is raw SQL: its text after the
 * "!" goes into the statement and gets no placeholder or argument. Any other value becomes a
 * numbered "@n" placeholder. The fragment builders and the Extract methods skip the same "!"
 * values in the same dictionary order, which keeps placeholder @n matched to argument n.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Optimizer.Infrastructure.Database
{
    public static class SQLHelper
    {
        private const string PrepTag = "@";
        private const string CustomSqlTag = "!";

        public static System.Tuple<string, string> PrepareInsertStatement(Dictionary<string, string> data)
        {
            var columns = "";
            var values = "";
            var counter = 0;
            var placeHolderIndex = 0;

            foreach (var v in data)
            {
                columns += v.Key;
                //We need to prepare the values for the prepared statement => @{placeHolderIndex}; a "!" value is raw SQL and takes none
                if (v.Value.StartsWith(CustomSqlTag))
                    values += v.Value.Substring(1);
                else
                    values += $"{PrepTag}{placeHolderIndex++}";
                // counter counts every column for the comma logic, while placeHolderIndex counts
                // only bound values.
                counter++;
                if (counter < data.Count)
                {
                    columns += ",";
                    values += ",";
                }
            }

            return new System.Tuple<string, string>(columns, values);
        }

        public static string CreateSetStatement(Dictionary<string, string> data)
        {
            var where = "";

            var currentIndex = 0;
            var placeHolderIndex = 0;

            foreach (var v in data)
            {
                if (v.Value.StartsWith(CustomSqlTag))
                {
                    where += $"{v.Key}={v.Value.Substring(1)}";
                }
                else
                {
                    where += $"{v.Key}=@{placeHolderIndex}";
                    placeHolderIndex++;
                }

                currentIndex++;
                if (currentIndex < data.Count)
                {
                    where += ",";
                }
            }

            return where;
        }

        public static int CountPreparedStatements(Dictionary<string, string> data)
        {
            // Number of placeholders the builders emit for this dictionary, e.g. 2 for {A:"1",
            // B:"!x", C:"2"}.
            return data.Count(item => !item.Value.StartsWith(CustomSqlTag));
        }

        /// <summary>
        /// Values are copied in as written, with no placeholders and no "!" handling, and joined
        /// with " AND ", so {a.Id:"b.Id"} gives "a.Id=b.Id".
        /// </summary>
        public static string CreateOnStatement(Dictionary<string, string> data)
        {
            var where = "";

            var counter = 0;

            foreach (var v in data)
            {
                where += $"{v.Key}={v.Value}";
                counter++;
                if (counter < data.Count)
                {
                    where += " AND ";
                }
            }

            return where;
        }

        public static string CreateWhereStatement(Dictionary<string, string> where, int startIndex)
        {
            var sql = "";

            if (where.Any())
            {
                sql += " WHERE ";
                var currentIndex = 0;
                var placeHolderIndex = 0;
                foreach (var v in where)
                {
                    if (v.Value.StartsWith(CustomSqlTag))
                    {
                        // No "=" is added for raw values, so the value carries its own operator:
                        // {Size:"!>100"} gives "Size>100".
                        sql += $"{v.Key}{v.Value.Substring(1)}";
                    }
                    else
                    {
                        sql += $"{v.Key}=@{placeHolderIndex + startIndex}";
                        placeHolderIndex++;
                    }

                    currentIndex++;
                    if (currentIndex < where.Count)
                    {
                        sql += " AND ";
                    }
                }
            }

            return sql;
        }

        public static string CreateColumnsStatement(Dictionary<string, string> columns)
        {
            var result = "";
            var colCounter = 0;

            foreach (var col in columns)
            {
                // Each entry is "name type", e.g. {Id:"INTEGER"} gives "Id INTEGER".
                result += col.Key + " " + col.Value;
                colCounter++;
                if (colCounter < columns.Count)
                {
                    result += ",";
                }
            }

            return result;
        }

        public static string CreateColumnsStatement(List<string> columns)
        {
            var result = "";
            var colCounter = 0;

            foreach (var col in columns)
            {
                result += col;
                colCounter++;
                if (colCounter < columns.Count)
                {
                    result += ",";
                }
            }

            return result;
        }

        /// <summary>
        /// Skips "!" values, so the count equals CountPreparedStatements(data).
        /// </summary>
        public static List<string> ExtractValues(Dictionary<string, string> data)
        {
            var result = new List<string>();
            foreach (var v in data)
            {
                if (!v.Value.StartsWith(CustomSqlTag))
                {
                    result.Add(v.Value);
                }
            }

            return result;
        }

        public static List<List<string>> ExtractBulkValues(List<Dictionary<string, string>> data)
        {
            var result = new List<List<string>>();

            foreach (var row in data)
            {
                var rowEntry = new List<string>();
                foreach (var v in row)
                {
                    if (!v.Value.StartsWith(CustomSqlTag))
                    {
                        rowEntry.Add(v.Value);
                    }
                }

                result.Add(rowEntry);
            }

            return result;
        }

        /// <summary>
        /// Merges several row lists column-wise: result row i holds row i's values from data[0],
        /// then from data[1], and so on, so [[{A:1}],[{B:2}]] gives [["1","2"]]. data[0] fixes the
        /// row count. Extra rows in later lists are dropped by the break, and a shorter later list
        /// adds nothing to the remaining rows.
        /// </summary>
        public static List<List<string>> ExtractBulkValues(List<List<Dictionary<string, string>>> data)
        {
            var result = new List<List<string>>();

            if (data.Any())
            {
                foreach (var row in data[0])
                {
                    var rowEntry = new List<string>();
                    foreach (var v in row)
                    {
                        if (!v.Value.StartsWith(CustomSqlTag))
                        {
                            rowEntry.Add(v.Value);
                        }
                    }

                    result.Add(rowEntry);
                }

                for (var i = 1; i < data.Count; i++)
                {
                    var index = 0;
                    foreach (var row in data[i])
                    {
                        if (index >= result.Count)
                        {
                            break;
                        }

                        var rowEntry = result[index++];
                        foreach (var v in row)
                        {
                            if (!v.Value.StartsWith(CustomSqlTag))
                            {
                                rowEntry.Add(v.Value);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Appends every value of data2[i] to row i, with no "!" filtering. Rows past the end of
        /// data2 get nothing, and if data2 is empty while data1 is not, data2[0] throws.
        /// </summary>
        public static List<List<string>> ExtractBulkValues(List<Dictionary<string, string>> data1, List<Dictionary<string, string>> data2)
        {
            var result = ExtractBulkValues(data1);

            var index = 0;

            foreach (var r in result)
            {
                var dict = data2[index];

                foreach (var v in dict)
                {
                    r.Add(v.Value);
                }

                index++;

                if (index >= data2.Count)
                {
                    break;
                }
            }

            return result;
        }
    }
}
