using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.SystemSpeedup.Infrastructure.Database
{
    /// <summary>
    /// Builds comma-separated SQL fragments from column/value maps; dictionary enumeration order
    /// decides both column order and parameter numbering, so every fragment built from one map must
    /// be enumerated the same way.
    /// </summary>
    public static class SQLHelper
    {
        //used to recognize that we have a SQL Parameter in the data string
        public const string PrepTag = "@";
        public const string CustomSqlTag = "?";

        // For given key -value pairs of (columns,argument)
        // Prepare two strings where the argument is a number "up to count" each delimited by a comma
        //
        // Example "USER,NUMBER,TYPE" "@0,@1,@2"
        //
        public static Tuple<string, string> PrepareInsertStatement(Dictionary<string, string> data)
        {
            // For {"USER":"a","NUMBER":"5"} this yields ("USER,NUMBER", "@0,@1"); an empty map
            // yields two empty strings. Values starting with "?" are spliced in as raw SQL and
            // consume no parameter number, as in CreateSetStatement and ExtractValues.
            var stringArguments = "";
            var stringValues = "";
            var i = 0;
            var prepCount = 0;
            foreach (var item in data)
            {
                stringArguments += item.Key;
                if (item.Value.StartsWith(CustomSqlTag))
                    stringValues += item.Value.Substring(1);
                else
                    stringValues = stringValues + (PrepTag) + prepCount++;
                ++i;
                // The comma is skipped only after the last entry, so the output never ends with a
                // separator.
                if (i >= data.Count)
                    continue;
                stringArguments += ",";
                stringValues += ",";
            }

            return new Tuple<string, string>(stringArguments, stringValues);
        }

        // for given key value pairs add for each pair
        // a string pair that ties a column (key) with an argument (value), 
        // each pair separated by a comma 
        public static string CreateSetStatement(Dictionary<string, string> data)
        {
            var result = "";
            var collectionCount = 0;
            var prepCount = 0;
            foreach (var item in data)
            {
                if (item.Value == null)
                {
                    // A null value is rejected here because the StartsWith check below would fail
                    // on it anyway.
                    throw new Exception("CreateSetStatement error: the value of the key \"" + item.Key + "\" is null");
                }
                else if (item.Value.StartsWith(CustomSqlTag))
                {
                    // Values starting with "?" are spliced in as raw SQL with the tag stripped and
                    // consume no parameter number, so {"A":"?A+1","B":"x"} gives "A=A+1,B=@0".
                    result = result + (item.Key + "=" + item.Value.Substring(1));
                }
                else
                {
                    result = result + (item.Key + "=" + PrepTag + prepCount);
                    ++prepCount;
                }

                ++collectionCount;
                if (collectionCount >= data.Count)
                    continue;
                result += ",";
            }

            return result;
        }

        public static int CountPreparedStatements(Dictionary<string, string> data)
        {
            // Must agree with ExtractValues: both count only values that do not start with "?"; a
            // null value throws here.
            return data.Count(item => !item.Value.StartsWith(CustomSqlTag));
        }

        // for a given key-value pairs create for each pair
        // a string that pairs a column (key) and the value, each pair seprated
        // by AND
        // "COLUMN" = 5 AND "COLUMN2"= "VALUE"
        public static string CreateOnStatement(Dictionary<string, string> data)
        {
            var onStatement = "";
            int collectionCount = 0;
            foreach (var item in data)
            {
                // Values are concatenated verbatim with no parameters, so each value must already
                // be valid SQL.
                onStatement = onStatement + (item.Key + "=" + item.Value);
                ++collectionCount;
                if (collectionCount >= data.Count)
                    continue;
                onStatement += " AND ";
            }

            return onStatement;
        }

        // For given key pair values 
        // create a string of the following format using prepared statements
        //  Key = PrefTag+1 AND Key2 = PrefTab+2 AND
        public static string CreateWhereStatement(Dictionary<string, string> where, int startIndex)
        {
            var whereStatement = "";
            // An empty map yields an empty string rather than a bare " WHERE ".
            if (where.Any())
            {
                whereStatement += (" WHERE ");
                var collectionCount = 0;
                var prepCount = 0;
                foreach (var item in where)
                {
                    if (item.Value == null)
                    {
                        throw new Exception("CreateWhereStatement error: the value of the key \"" + item.Key + "\" is null");    
                    }
                    else if (item.Value.StartsWith(CustomSqlTag))
                    {
                        // No "=" is inserted for raw values, so the value must carry its own
                        // operator, e.g. {"Age":"?>5"} gives "Age>5".
                        whereStatement = whereStatement + (item.Key + item.Value.Substring(1));
                    }
                    else
                    {
                        // startIndex lets WHERE parameters follow those of a SET clause, e.g.
                        // after two SET parameters the first WHERE parameter is @2.
                        whereStatement = whereStatement + (item.Key + "=" + PrepTag + (prepCount + startIndex));
                        ++prepCount;
                    }

                    ++collectionCount;
                    if (collectionCount >= where.Count)
                        continue;
                    whereStatement += " AND ";
                }
            }
            return whereStatement;
        }

        //Creates concated string for a given list separeted by comma
        // Column VALUE "Key" "Value", "Animal" "Dog" --> "Key" "Value" , "Animal" "Dog" 
        public static string CreateColumnsStatement(Dictionary<string, string> columns)
        {
            var result = "";
            var colections = 0;
            foreach (var item in columns)
            {
                // Each entry becomes "name type", as in a column list for a table definition.
                result = result + (item.Key + " " + item.Value);
                ++colections;
                if (colections >= columns.Count)
                    continue;
                result += ",";
            }

            return result;
        }

        //Creates concated string for a given list separeted by comma
        // ["Key","Animal"]  - > "Key" , "Animal" 
        public static string CreateColumnsStatement(List<string> columns)
        {
            var result = "";
            var colections = 0;
            foreach (var item in columns)
            {
                result += item;
                ++colections;
                if (colections >= columns.Count)
                    continue;
                result += ",";
            }

            return result;
        }

        //Create a list of strings that represent the values of the column 
        // Column Key -  VALUE , "COlumn2" - "VALUE2"  - > ["VALUE","VALUE2"]
        // Extract only values that are not custom sql strings (which start with ?)   
        public static List<string> ExtractValues(Dictionary<string, string> data)
        {
            var values = new List<string>();
            // Output order matches the "@n" numbering produced by CreateSetStatement and
            // CreateWhereStatement for the same map.
            foreach (var item in data.Where(item => !item.Value.StartsWith(CustomSqlTag)))
            {
                values.Add(item.Value);
            }
            return values;
        }

        //List of Dictionary (over a List of Columns we a creating a dictionary) + Column.Val meens a bulk (List) of Collumn.VALUES
        //
        // So we have a List of Dictionaries represnting collection of Tables objects 
        // For each dictionary take a KVP and crate a list for the values
        // We End up with a
        // Bulk (collection) of List of values
        public static List<List<string>> ExtractBulkValues(List<Dictionary<string, string>> data)
        {
            var bulkList = new List<List<string>>();
            foreach (var item in data)
            {
                var list = new List<string>();
                foreach (var item2 in item.Where(item2 => !item2.Value.StartsWith(CustomSqlTag)))
                {
                    list.Add(item2.Value);
                }
                bulkList.Add(list);
            }
            return bulkList;
        }

        /// <summary>
        /// Merges several parallel lists of maps row by row: row n collects the parameter values of
        /// entry n from each list in turn.
        /// </summary>
        public static List<List<string>> ExtractBulkValues(List<List<Dictionary<string, string>>> data)
        {
            var result = new List<List<string>>();
            if (data.Any())
            {
                foreach (var item in data[0])
                {
                    var list1 = new List<string>();
                    foreach (var item2 in item.Where(item2 => !item2.Value.StartsWith(CustomSqlTag)))
                    {
                        list1.Add(item2.Value);
                    }
                    result.Add(list1);
                }
                for (var index = 1; index < data.Count; ++index)
                {
                    var offset = 0;
                    foreach (var item in data[index])
                    {
                        // Rows beyond the length of the first list are dropped.
                        if (offset >= result.Count)
                            break;
                        var list2 = result[offset++];
                        foreach (var item2 in item.Where(item2 => !item2.Value.StartsWith(CustomSqlTag)))
                        {
                            list2.Add(item2.Value);
                        }
                    }
                }
            }
            return result;
        }

        // data2 is a list of dictionary - where we asume that Value part of all of the KVP
        // are either values we need to extract as a list of Values representing all of the values
        // in the dictionary in data1. This extends the list with them - where the similar index
        // reprs the dictionary concept of similar key-value pair
        public static List<List<string>> ExtractBulkValues(List<Dictionary<string, string>> data1,
            List<Dictionary<string, string>> data2)
        {
            // Values from data2 are appended, raw "?" entries excluded, after the filtered
            // values of data1.
            var bulkList = ExtractBulkValues(data1);
            var index1 = 0;
            foreach (var list in bulkList)
            {
                foreach (var item in data2[index1].Where(item => !item.Value.StartsWith(CustomSqlTag)))
                {
                    list.Add(item.Value);
                }
                ++index1;
                // Stops once data2 runs out, so rows of data1 beyond it get no extra values.
                if (index1 >= data2.Count)
                    break;
            }
            return bulkList;
        }
    }

}
