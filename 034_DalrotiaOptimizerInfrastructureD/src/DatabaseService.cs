/*
 * Turns table-level requests into SQLite statements and runs them through an injected backend.
 * Each public method checks its inputs first and returns false, null or 0 when the table name is
 * blank or a required dictionary is empty. It then fills a query template with names and clauses
 * built by SQLHelper, and passes the values separately as a parameter list. Bulk methods build one
 * statement from the first row and hand the backend one value list per row. Initialize has to open
 * the backend before any query, and Dispose closes it and drops the reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Infrastructure.Database.SQLite;


namespace Dalrotia.Optimizer.Infrastructure.Database
{
    /// <summary>
    /// DatabaseService implemented with sqlite database backend
    /// </summary>
    public class DatabaseService : IDatabaseService, IDisposable
    {
        /// <summary>
        /// Holds the path last passed to Initialize; it stays empty if Initialize only ever
        /// received a blank value, and DatabaseName then returns the empty string.
        /// </summary>
        private string _dataBase = string.Empty;

        /// <summary>
        /// Filled by Unity property injection when the service is resolved through the container;
        /// every query goes through it, and Dispose sets it to null after closing.
        /// </summary>
        [Dependency]
        public IDatabaseBackend Db { get; set; }

        #region IDatabaseService implementation

        /// <summary>
        /// A blank path is ignored entirely, so neither the stored name nor the backend changes;
        /// the bool returned by Db.Open is discarded.
        /// </summary>
        public void Initialize(string dataBase)
        {
            if (!string.IsNullOrWhiteSpace(dataBase))
            {
                _dataBase = dataBase;
                // Init database
                Db.Open(dataBase);
            }
        }

        public string DatabaseName()
        {
            return _dataBase;
        }

        public bool Insert(string tableName, Dictionary<string, string> data)
        {
            // Enumerable.Any throws ArgumentNullException when data is null, so a null dictionary
            // fails here instead of returning false.
            if (string.IsNullOrWhiteSpace(tableName) || !data.Any())
            {
                return false;
            }

            // Item1 fills the column list and Item2 the placeholder list of the template below.
            var insert = SQLHelper.PrepareInsertStatement(data);
            const string query = "INSERT INTO {0} ({1}) VALUES ({2})";
            var res = Db.Execute(string.Format(query, tableName, insert.Item1, insert.Item2),
                SQLHelper.ExtractValues(data));
            // Success means at least one row was written; the SQLite backend returns -1 on a
            // failed statement, which also yields false.
            return (res > 0);
        }

        public bool BulkInsert(string tableName, List<Dictionary<string, string>> data)
        {
            if (string.IsNullOrWhiteSpace(tableName) || !data.Any())
            {
                return false;
            }

            // The statement is built once from data[0], so every row is expected to carry the same
            // keys in the same order as the first.
            var insert = SQLHelper.PrepareInsertStatement(data[0]);
            const string query = "INSERT INTO {0} ({1}) VALUES ({2})";
            // With the SQLite backend all rows run in one transaction, and the result is the
            // summed row count, or 0 if any row fails and the batch is rolled back.
            var res = Db.ExecuteBulk(string.Format(query, tableName, insert.Item1, insert.Item2),
                SQLHelper.ExtractBulkValues(data));
            return (res > 0);
        }

        public DatabaseBackendExecuteResults Select(string tableName, Dictionary<string, string> @where)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return null;
            }

            const string query = "SELECT * FROM {0}{1}";
            // The second argument of CreateWhereStatement is the first placeholder number; plain
            // selects start at 0 because the WHERE values are the only parameters.
            return Db.ExecuteRead(string.Format(query, tableName, SQLHelper.CreateWhereStatement(@where, 0)),
                SQLHelper.ExtractValues(@where));
        }

        public DatabaseBackendExecuteResults CustomSelect(string query, List<string> args)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return null;
            }
            return Db.ExecuteRead(query, args);
        }

        public DatabaseBackendExecuteResults SelectRange(string tableName, Dictionary<string, string> @where,
            string orderBy = "Id", string orderSort = "Asc", int limit = -1, int offset = -1)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return null;
            }

            const string query = "SELECT * FROM {0}{1}";
            const string sort = "{0} ORDER BY {1} COLLATE NOCASE {2}";
            // The template puts no space before {1}, so the text from CreateWhereStatement follows
            // the table name directly.
            var queryString = string.Format(query, tableName, SQLHelper.CreateWhereStatement(@where, 0));

            // COLLATE NOCASE makes text ordering case-insensitive; orderBy and orderSort go into
            // the SQL text as given.
            queryString = String.Format(sort, queryString, orderBy, orderSort);

            // If limit set
            if (limit > 0)
            {
                // For example, limit 10 and offset 20 append " LIMIT 10 OFFSET 20"; a limit of 0
                // or less means no limit, and the offset is then ignored as well.
                queryString = queryString + " LIMIT " + limit;

                // If over set
                if (offset > 0)
                {
                    queryString = queryString + " OFFSET " + offset;
                }
            }

            return Db.ExecuteRead(queryString, SQLHelper.ExtractValues(@where));
        }

        /// <summary>
        /// Four reads produce count and SUM(FileSize) for rows with Checked=1 and rows with
        /// Checked=0; rows with any other Checked value fall into neither total. For example, 3
        /// checked rows of 100 bytes in total and 2 unchecked rows of 50 give AchievableCount 5,
        /// AchievableSize 150, CheckedCount 3 and CheckedSize 100.
        /// </summary>
        public ScannerSubcategorySummary GetSubcategorySummary(string tableName, Dictionary<string, string> @where)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return null;
            }

            // The dictionary copy constructor throws ArgumentNullException on a null @where; the
            // indexer then overwrites any Checked filter the caller supplied.
            var whereForChecked = new Dictionary<string, string>(@where);
            whereForChecked["Checked"] = "1";

            const string queryForCountWithCheck = "SELECT COUNT(*) FROM {0}{1}";
            var queryStringForCountWithCheck = string.Format(queryForCountWithCheck, tableName,
                    SQLHelper.CreateWhereStatement(whereForChecked, 0));

            const string queryForSumWithCheck = "SELECT SUM(FileSize) FROM {0}{1}";
            var queryStringForSumWithCheck = string.Format(queryForSumWithCheck, tableName,
                    SQLHelper.CreateWhereStatement(whereForChecked, 0));

            // Works on a copy, so the caller's own dictionary is not changed by the unchecked filter.
            @where = new Dictionary<string, string>(@where);
            @where["Checked"] = "0";

            const string queryForCountWithoutCheck = "SELECT COUNT(*) FROM {0}{1}";
            var queryStringForCountWithoutCheck = string.Format(queryForCountWithoutCheck, tableName,
                    SQLHelper.CreateWhereStatement(@where, 0));

            const string queryForSumWithoutCheck = "SELECT SUM(FileSize) FROM {0}{1}";
            var queryStringForSumWithoutCheck = string.Format(queryForSumWithoutCheck, tableName,
                    SQLHelper.CreateWhereStatement(@where, 0));

            var helperDatabaseBackendResult = Db.ExecuteRead(queryStringForCountWithCheck, SQLHelper.ExtractValues(whereForChecked));
            // The key is the expression text, because that is the column name SQLite reports for
            // an unaliased expression; a different spelling would not match and would give 0.
            var fieldName = "COUNT(*)";
            var checkedItemsNumber = ExtractResultFromDatabaseExecuteResult(helperDatabaseBackendResult, fieldName);

            helperDatabaseBackendResult = Db.ExecuteRead(queryStringForCountWithoutCheck, SQLHelper.ExtractValues(@where));
            fieldName = "COUNT(*)";
            var uncheckedItemsNumber = ExtractResultFromDatabaseExecuteResult(helperDatabaseBackendResult, fieldName);

            helperDatabaseBackendResult = Db.ExecuteRead(queryStringForSumWithCheck, SQLHelper.ExtractValues(whereForChecked));
            // SUM over no matching rows is NULL, and the backend turns it into an empty string, so
            // the helper yields 0 instead of failing.
            fieldName = "SUM(FileSize)";
            var checkedItemsTotalSize = ExtractResultFromDatabaseExecuteResult(helperDatabaseBackendResult, fieldName);

            helperDatabaseBackendResult = Db.ExecuteRead(queryStringForSumWithoutCheck, SQLHelper.ExtractValues(@where));
            fieldName = "SUM(FileSize)";
            var uncheckedItemsTotalSize = ExtractResultFromDatabaseExecuteResult(helperDatabaseBackendResult, fieldName);

            return new ScannerSubcategorySummary
            {
                AchievableCount = checkedItemsNumber + uncheckedItemsNumber,
                AchievableSize = checkedItemsTotalSize + uncheckedItemsTotalSize,
                CheckedCount = checkedItemsNumber,
                CheckedSize = checkedItemsTotalSize,
            };
        }

        /// <summary>
        /// Reads the first row only; it returns 0 when there is no row, the key is missing or the
        /// value is blank. Convert.ToInt64 throws FormatException on non-integer text such as a
        /// fractional sum.
        /// </summary>
        private long ExtractResultFromDatabaseExecuteResult(DatabaseBackendExecuteResults result, string resultKey)
        {
            long match = 0;
            if (result.Count > 0 && result[0].ContainsKey(resultKey))
            {
                var str = result[0][resultKey];

                if (string.IsNullOrWhiteSpace(str))
                {
                    match = 0;
                }
                else
                {
                    match = Convert.ToInt64(str);
                }
            }
            return match;
        }

        public DatabaseBackendExecuteResults SelectDistinct(string tableName,
            string column, Dictionary<string, string> @where)
        {
            if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(column))
            {
                return null;
            }

            // Returns one row per distinct value of the column, keyed by the column text as given.
            const string query = "SELECT DISTINCT {0} FROM {1}{2}";
            return Db.ExecuteRead(string.Format(query, column, tableName,
                SQLHelper.CreateWhereStatement(@where, 0)),
                SQLHelper.ExtractValues(@where));
        }

        public long SelectSum(string tableName, string column, Dictionary<string, string> @where)
        {
            if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(column))
            {
                return 0;
            }

            // The same expression string serves as the select expression and as the key looked up
            // in the result row, so both always agree.
            var result = string.Format("SUM({0})", column);
            const string query = "SELECT {0} FROM {1}{2}";
            var queryString = string.Format(query, result, tableName, SQLHelper.CreateWhereStatement(@where, 0));

            var results = Db.ExecuteRead(queryString, SQLHelper.ExtractValues(@where));
            const long match = 0;
            // Gives 0 when there are no rows, or when the sum is NULL because no row matched.
            if (results.Count > 0 && results[0].ContainsKey(result))
            {
                var str = results[0][result];

                if (string.IsNullOrWhiteSpace(str))
                {
                    return 0;
                }
                return Convert.ToInt64(str);
            }
            return match;
        }

        public long SelectCount(string tableName, Dictionary<string, string> @where)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return 0;
            }

            // COUNT(*) always yields one row, so the fallback to 0 only applies when the key does
            // not match the reported column name.
            var result = "COUNT(*)";
            const string query = "SELECT {0} FROM {1}{2}";
            var queryString = string.Format(query, result, tableName, SQLHelper.CreateWhereStatement(@where, 0));

            var results = Db.ExecuteRead(queryString, SQLHelper.ExtractValues(@where));
            const long match = 0;
            if (results.Count > 0 && results[0].ContainsKey(result))
            {
                var str = results[0][result];
                if (string.IsNullOrWhiteSpace(str))
                {
                    return 0;
                }
                return Convert.ToInt64(str);
            }
            return match;
        }

        public bool Create(string tableName, Dictionary<string, string> columns)
        {
            if (string.IsNullOrWhiteSpace(tableName) || !columns.Any())
            {
                return false;
            }

            const string query = "CREATE TABLE {0} ({1})";
            // Success is res >= 0 because a DDL statement changes no rows.
            var res = Db.Execute(string.Format(query, tableName, SQLHelper.CreateColumnsStatement(columns)), null);
            // Execute returns 0 for DDL and -1 for errors.
            return (res >= 0);
        }

        public bool Clear(string tableName)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return false;
            }

            // Removes every row but keeps the table; an already empty table still counts as
            // success because 0 rows changed is not below zero.
            const string query = "DELETE FROM {0}";
            var res = Db.Execute(string.Format(query, tableName), null);
            return (res >= 0);
        }

        public bool Delete(string tableName, Dictionary<string, string> @where)
        {
            // The empty-filter check keeps this from deleting the whole table; Clear is the call
            // for that. Deleting nothing that matched returns false.
            if (string.IsNullOrWhiteSpace(tableName) || !@where.Any())
            {
                return false;
            }

            const string query = "DELETE FROM {0}{1}";
            var res = Db.Execute(string.Format(query, tableName,
                SQLHelper.CreateWhereStatement(@where, 0)), SQLHelper.ExtractValues(@where));
            return (res > 0);
        }

        public bool BulkDelete(string tableName, List<Dictionary<string, string>> @where)
        {
            if (string.IsNullOrWhiteSpace(tableName) || !@where.Any())
            {
                return false;
            }

            const string query = "DELETE FROM {0}{1}";
            // The clause comes from @where[0]; every dictionary in the list supplies one parameter
            // set for the same statement.
            var res = Db.ExecuteBulk(string.Format(query, tableName,
                SQLHelper.CreateWhereStatement(@where[0], 0)), SQLHelper.ExtractBulkValues(@where));
            return (res > 0);
        }

        public bool Update(string tableName, Dictionary<string, string> data, Dictionary<string, string> @where)
        {
            if (string.IsNullOrWhiteSpace(tableName) || !data.Any())
            {
                return false;
            }

            const string query = "UPDATE {0} SET {1}{2}";
            var values = SQLHelper.ExtractValues(data);
            // Values follow placeholder order, with SET values first and then WHERE values. For
            // example, with two data columns the SET part uses @0 and @1, the WHERE numbering
            // starts at 2, and the list holds the two data values followed by the filter values.
            values.AddRange(SQLHelper.ExtractValues(@where));
            var res = Db.Execute(string.Format(query, tableName, SQLHelper.CreateSetStatement(data),
                SQLHelper.CreateWhereStatement(@where, SQLHelper.CountPreparedStatements(data))),
                values);
            // Matching no rows returns false, the same as a failed statement.
            return (res > 0);
        }

        public bool Exists(string tableName)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return false;
            }

            // sqlite_master also lists indexes, views and triggers, so any schema object with this
            // name makes the result true.
            const string query = "SELECT name FROM sqlite_master WHERE name=@0";
            var data = Db.ExecuteRead(query, new List<string> { tableName });
            return (data.Count > 0);
        }

        public void Dispose()
        {
            try
            {
                // Exceptions from closing are swallowed; Db is cleared only when it was open and
                // Close returned, so an unopened backend stays referenced.
                if (Db != null && Db.Opened())
                {
                    Db.Close();
                    Db = null;
                }
            }
            catch (Exception)
            {
            }
        }

        public DatabaseBackendExecuteResults SelectInnerJoin(string tableName, string joinTableName,
            Dictionary<string, string> joinon, Dictionary<string, string> @where)
        {
            if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(joinTableName) || !joinon.Any())
            {
                return null;
            }

            // Only the columns of the first table are returned; the ON clause comes from joinon
            // without parameters, while the WHERE values are bound.
            const string query = "SELECT {0}.* FROM {0} INNER JOIN {1} ON {2}{3}";
            return Db.ExecuteRead(string.Format(query, tableName, joinTableName,
                SQLHelper.CreateOnStatement(joinon), SQLHelper.CreateWhereStatement(@where, 0)), SQLHelper.ExtractValues(@where));
        }

        public bool BulkUpdate(string tableName, List<Dictionary<string, string>> data,
            List<Dictionary<string, string>> @where)
        {
            if (string.IsNullOrWhiteSpace(tableName) || !data.Any() || !@where.Any())
            {
                return false;
            }

            const string query = "UPDATE {0} SET {1}{2}";
            // Like Update, but as a batch: the SET and WHERE text come from data[0] and @where[0],
            // and each parameter set must follow that placeholder order.
            var res = Db.ExecuteBulk(string.Format(query, tableName, SQLHelper.CreateSetStatement(data[0]),
                SQLHelper.CreateWhereStatement(@where[0], SQLHelper.CountPreparedStatements(data[0]))),
                SQLHelper.ExtractBulkValues(new List<List<Dictionary<string, string>>> { data, @where }));
            return (res > 0);
        }

        public bool Index(string tableName, string indexName, List<string> columns)
        {
            if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(indexName) || !columns.Any())
            {
                return false;
            }

            const string query = "CREATE INDEX {0} ON {1} ({2})";
            var res = Db.Execute(string.Format(query, indexName, tableName,
                SQLHelper.CreateColumnsStatement(columns)), new List<string>());
            return (res >= 0);
        }

        public bool BulkUpdateInsert(string tableName, List<Dictionary<string, string>> data,
            List<Dictionary<string, string>> @where)
        {
            // Neither batch result is checked, so once the inputs pass this test the method
            // returns true even if rows failed.
            if (string.IsNullOrWhiteSpace(tableName) || !data.Any() || !@where.Any())
            {
                return false;
            }

            // Update or ignore
            const string queryUpdate = "UPDATE OR IGNORE {0} SET {1}{2}";
            // UPDATE OR IGNORE skips a row whose change would break a constraint instead of
            // stopping the statement.
            Db.ExecuteBulk(string.Format(queryUpdate, tableName, SQLHelper.CreateSetStatement(data[0]),
                SQLHelper.CreateWhereStatement(@where[0], SQLHelper.CountPreparedStatements(data[0]))),
                SQLHelper.ExtractBulkValues(new List<List<Dictionary<string, string>>> { data, @where }));


            // Insert entries which are not in the table already
            var insert = SQLHelper.PrepareInsertStatement(data[0]);
            // For each row, the SELECT produces the values only when no existing row matches the
            // filter, so rows already updated above are not inserted again.
            const string queryInsert = "INSERT INTO {0} ({1}) SELECT {2} WHERE NOT EXISTS (SELECT 1 FROM {0}{3})";
            Db.ExecuteBulk(string.Format(queryInsert, tableName, insert.Item1, insert.Item2,
                SQLHelper.CreateWhereStatement(@where[0], SQLHelper.CountPreparedStatements(data[0]))),
                SQLHelper.ExtractBulkValues(data, @where));

            return true;
        }

        public bool Drop(string tableName)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return false;
            }

            // DROP TABLE also removes the table's indexes in SQLite.
            const string query = "DROP TABLE {0}";
            var res = Db.Execute(string.Format(query, tableName), null);
            return (res >= 0);
        }

        public bool Alter(string tableName, Dictionary<string, string> columns)
        {
            if (string.IsNullOrWhiteSpace(tableName) || !columns.Any())
            {
                return false;
            }

            // The text from CreateColumnsStatement follows ADD COLUMN directly.
            const string query = "ALTER TABLE {0} ADD COLUMN {1}";
            var res = Db.Execute(string.Format(query, tableName, SQLHelper.CreateColumnsStatement(columns)), null);
            return (res >= 0);
        }

        public DatabaseBackendExecuteResults Pragma(string pragmaName)
        {
            if (string.IsNullOrWhiteSpace(pragmaName))
            {
                return null;
            }

            const string query = "PRAGMA {0}";
            var res = Db.ExecuteRead(string.Format(query, pragmaName), null);
            return res;
        }

        public bool DropIndex(string indexName)
        {
            if (string.IsNullOrWhiteSpace(indexName))
            {
                return false;
            }

            const string query = "DROP INDEX {0}";
            var res = Db.Execute(string.Format(query, indexName), null);
            return (res >= 0);
        }

        public bool Vacuum()
        {
            // VACUUM rebuilds the database file, and SQLite refuses it while a transaction is open
            // on the connection.
            const string query = "VACUUM";
            var res = Db.Execute(query, null);
            return (res >= 0);
        }
        #endregion
    }
}
