/*
 * Builds SQL statements from table names and string dictionaries and runs them through an injected
 * IDatabaseBackend, with an optional text log of each call. DatabaseService does the work. Each of
 * its methods rejects a blank name or empty input, concatenates the statement, and passes
 * parameter values from SQLHelper to Db.Execute, ExecuteBulk or ExecuteRead. It then turns the
 * backend's numeric result into a bool or long. DatabaseServiceLogable holds its own
 * DatabaseService and forwards each IDatabaseService call to it, recording the call in a list of
 * entries while logging is on. Initialize opens the database on the backend through Db.Open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dalrotia.GameBooster.Infrastructure.Common;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using Microsoft.Practices.Unity;
using Dalrotia.GameBooster.Core.Contracts;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    /// <summary>
    /// One result row, mapping each column name to its value as text; SelectCount and SelectSum
    /// read their number out of the first such row.
    /// </summary>
    public class DatabaseBackendExecuteResultItem : Dictionary<string, string>
    {
    }

    public class DatabaseBackendExecuteResults : List<DatabaseBackendExecuteResultItem>
    {
    }

    /// <summary>
    /// Forwards each IDatabaseService call to the DatabaseService held in _db, adding one log entry
    /// per call while a log is active between StartLog and EndLog.
    /// </summary>
    public class DatabaseServiceLogable : IDatabaseService
    {
        /// <summary>
        /// Created together with the wrapper; only its backend comes from outside, through the Db
        /// property.
        /// </summary>
        protected DatabaseService _db = new DatabaseService();
        /// <summary>
        /// One StringBuilder per logged call; null means logging is off, which every Log helper
        /// checks first.
        /// </summary>
        protected List<StringBuilder> _log;

        /// <summary>
        /// Unity injects the backend here, and getter and setter both go to _db, so the wrapper and
        /// the inner service share one backend.
        /// </summary>
        [Dependency]
        public IDatabaseBackend Db 
        {
            get
            {
                return _db.Db;
            }
            set
            {
                _db.Db = value;
            }
        }

        public void StartLog()
        {
            // Calling this again discards any entries not yet collected by EndLog.
            _log = new List<StringBuilder>();
        }

        public string EndLog()
        {
            // Each entry is prefixed with a newline, so the result starts with one: entries A and
            // B give newline, A, newline, B, and no entries give an empty string.
            string s = String.Empty;
            foreach (string l in _log.Select(l => l.ToString()))
                s += "\n" + l;

            // Clearing the list switches logging off until the next StartLog.
            _log = null;
            return s;
        }

        /// <summary>
        /// Starts a new entry stamped with the local time as hours, minutes, seconds and
        /// milliseconds. LogTable, LogParam and LogData append to the latest entry, so each public
        /// method calls LogAction before them.
        /// </summary>
        private void LogAction(string action)
        {
            if (_log == null)
                return;

            _log.Add(new StringBuilder(DateTime.Now.ToString("HH:mm:ss.fff") + " Action:" + action));
        }

        /// <summary>
        /// Appends a tab-separated Table field to the entry that LogAction just added, e.g.
        /// "12:03:04.567 Action:Drop" becomes "12:03:04.567 Action:Drop\tTable:Games".
        /// </summary>
        private void LogTable(string table)
        {
            if (_log == null)
                return;
            if (_log.Last() != null)
                _log.Last().Append("\tTable:" + table);
        }

        private void LogParam(string paramName, string paramValue)
        {
            if (_log == null)
                return;
            if (_log.Last() != null)
                _log.Last().Append("\t" + paramName + ":" + paramValue);
        }


        /// <summary>
        /// Integer variant of LogParam with the same output format.
        /// </summary>
        private void LogParam(string paramName, int paramValue)
        {
            if (_log == null)
                return;
            if (_log.Last() != null)
                _log.Last().Append("\t" + paramName + ":" + paramValue);
        }

        /// <summary>
        /// Writes the title, then every string followed by a semicolon, e.g. columns [A, B] gives
        /// "\tcolumns:A;B;".
        /// </summary>
        private void LogData(string title, List<string> data)
        {
            if (_log == null)
                return;
            var l = _log.LastOrDefault();
            if (l != null)
            {
                l.Append("\t" + title + ":");
                foreach (string s in data)
                {
                    l.Append(s + ";");
                }
            }
        }

        /// <summary>
        /// Writes each pair as key,value; so a where of {Name: X} becomes "\twhere:Name,X;".
        /// </summary>
        private void LogData(string title, Dictionary<string, string> data)
        {
            if (_log == null)
                return;
            var l = _log.LastOrDefault();
            if (l != null)
            {
                l.Append("\t" + title + ":");
                foreach (string s in data.Select(entry => entry.Key.ToString() + "," + entry.Value.ToString()))
                {
                    l.Append(s + ";");
                }
            }
        }


        /// <summary>
        /// Like the dictionary overload, but each row starts with its own tab so the rows stay
        /// apart within one entry.
        /// </summary>
        private void LogData(string title, List<Dictionary<string, string>> data)
        {
            if (_log == null)
                return;
            var l = _log.LastOrDefault();
            if (l != null)
            {
                l.Append("\t" + title + ":");
                foreach (Dictionary<string, string> d in data)
                {
                    l.Append("\t");
                    foreach (var s in d.Select(entry2 => entry2.Key.ToString() + "," + entry2.Value.ToString()))
                    {
                        l.Append(s + ";");
                    }
                }
            }
        }

        /// <see cref="IDatabaseService.Alter"/>
        public bool Alter(string tableName, Dictionary<string, string> columns)
        {
            // Log calls come before the forwarded call, so the entry is recorded even when the
            // inner call throws.
            LogAction("Alter");
            LogTable(tableName);
            LogData("columns", columns);
            return _db.Alter(tableName, columns);
        }

        /// <see cref="IDatabaseService.BulkDelete"/>
        public bool BulkDelete(string tableName, List<Dictionary<string, string>> where)
        {
            LogAction("BulkDelete");
            LogTable(tableName);
            LogData("where", where);
            return _db.BulkDelete(tableName, where);
        }

        /// <see cref="IDatabaseService.BulkInsert"/>
        public bool BulkInsert(string tableName, List<Dictionary<string, string>> data)
        {
            LogAction("BulkInsert");
            LogTable(tableName);
            LogData("data", data);
            return _db.BulkInsert(tableName, data);
        }

        /// <see cref="IDatabaseService.BulkUpdate"/>
        public bool BulkUpdate(string tableName, List<Dictionary<string, string>> data, List<Dictionary<string, string>> where)
        {
            LogAction("BulkUpdate");
            LogTable(tableName);
            LogData("data", data);
            LogData("where", where);
            return _db.BulkUpdate(tableName, data, where);
        }

        /// <see cref="IDatabaseService.Clear"/>
        public bool Clear(string tableName)
        {
            LogAction("Clear");
            LogTable(tableName);
            return _db.Clear(tableName);
        }

        /// <see cref="IDatabaseService.Create"/>
        public bool Create(string tableName, Dictionary<string, string> columns)
        {
            LogAction("Create");
            LogTable(tableName);
            LogData("columns", columns);
            return _db.Create(tableName, columns);
        }

        /// <see cref="IDatabaseService.DatabaseName"/>
        public string DatabaseName()
        {
            // Not logged, unlike the other calls.
            return _db.DatabaseName();
        }

        /// <see cref="IDatabaseService.Delete"/>
        public bool Delete(string tableName, Dictionary<string, string> where)
        {
            LogAction("Delete");
            LogTable(tableName);
            LogData("where", where);
            return _db.Delete(tableName, where);
        }

        /// <see cref="IDatabaseService.Dispose"/>
        public void Dispose()
        {
            // Logged without a table, before the inner service closes the backend.
            LogAction("Dispose");
            _db.Dispose();
        }

        /// <see cref="IDatabaseService.Drop"/>
        public bool Drop(string tableName)
        {
            LogAction("Drop");
            LogTable(tableName);
            return _db.Drop(tableName);
        }

        /// <see cref="IDatabaseService.DropIndex"/>
        public bool DropIndex(string indexName)
        {
            LogAction("DropIndex");
            // The index name is logged as a plain parameter because no table is involved.
            LogParam("indexName", indexName);
            return _db.DropIndex(indexName);
        }

        /// <see cref="IDatabaseService.Exists"/>
        public bool Exists(string tableName)
        {
            LogAction("Exists");
            LogTable(tableName);
            return _db.Exists(tableName);
        }

        /// <see cref="IDatabaseService.Index"/>
        public bool Index(string tableName, string indexName, List<string> columns)
        {
            LogAction("Index");
            LogTable(tableName);
            LogParam("indexName", indexName);
            LogData("columns", columns);
            return _db.Index(tableName, indexName, columns);
        }

        /// <see cref="IDatabaseService.Initialize"/>
        public void Initialize(string dataBase)
        {
            LogAction("Initialize");
            // Logs the name before forwarding, even a blank one that the inner Initialize ignores.
            LogParam("dataBase", dataBase);
            _db.Initialize(dataBase);
        }

        /// <see cref="IDatabaseService.Insert"/>
        public bool Insert(string tableName, Dictionary<string, string> data)
        {
            LogAction("Insert");
            LogTable(tableName);
            LogData("data", data);
            return _db.Insert(tableName, data);
        }

        /// <see cref="IDatabaseService.Pragma"/>
        public DatabaseBackendExecuteResults Pragma(string pragmaName)
        {
            LogAction("Pragma");
            LogParam("pragmaName", pragmaName);
            return _db.Pragma(pragmaName);
        }

        /// <see cref="IDatabaseService.Select"/>
        public DatabaseBackendExecuteResults Select(string tableName, Dictionary<string, string> where)
        {
            LogAction("Select");
            LogTable(tableName);
            LogData("where", where);
            return _db.Select(tableName, where);
        }

        /// <see cref="IDatabaseService.SelectCount"/>
        public long SelectCount(string tableName, Dictionary<string, string> where)
        {
            LogAction("SelectCount");
            LogTable(tableName);
            LogData("where", where);
            return _db.SelectCount(tableName, where);
        }

        /// <see cref="IDatabaseService.SelectSum"/>
        public long SelectSum(string tableName, string column, Dictionary<string, string> where)
        {
            LogAction("SelectSum");
            LogTable(tableName);
            LogParam("column", column);
            LogData("where", where);
            return _db.SelectSum(tableName, column, where);
        }

        /// <see cref="IDatabaseService.Update"/>
        public bool Update(string tableName, Dictionary<string, string> data, Dictionary<string, string> where)
        {
            LogAction("Update");
            LogTable(tableName);
            LogData("data", data);
            LogData("where", where);
            return _db.Update(tableName, data, where);
        }

        /// <see cref="IDatabaseService.Vacuum"/>
        public bool Vacuum()
        {
            LogAction("Vacuum");
            return _db.Vacuum();
        }
    }

    /// <summary>
    /// Implementation of IDatabaseService.
    /// </summary>
    /// <seealso cref="Dalrotia.GameBooster.Core.Host.Database.IDatabaseService" />
    public class DatabaseService : IDatabaseService
    {
        /// <summary>
        /// Name passed to the last Initialize with a non-blank argument; stays empty until then and
        /// is what DatabaseName returns.
        /// </summary>
        private string _dataBase = String.Empty;

        /// <summary>
        /// Gets or sets the database backend for the database service.
        /// </summary>
        /// <value>
        /// The database that the database service will work with.
        /// </value>
        [Dependency]
        public IDatabaseBackend Db
        {
            get;
            set;
        }

        /// <see cref="IDatabaseService.Initialize"/>
        public void Initialize(string dataBase)
        {
            // A blank name leaves the service untouched: no Open call and no change to
            // DatabaseName.
            if (String.IsNullOrWhiteSpace(dataBase))
                return;

            _dataBase = dataBase;
            Db.Open(dataBase);
        }

        /// <see cref="IDatabaseService.Alter"/>
        public bool Alter(string tableName, Dictionary<string, string> columns)
        {
            // Rejects a blank table or an empty column set before building any SQL.
            if (String.IsNullOrWhiteSpace(tableName) || !columns.Any())
                return false;

            foreach (var column in columns)
            {
                // One statement per column, with each name and type rendered by SQLHelper, because
                // SQLite's ALTER TABLE adds a single column per statement.
                string statement = "ALTER TABLE " + tableName + " ADD COLUMN " + SQLHelper.CreateColumnsStatement(new Dictionary<string, string>() { { column.Key, column.Value } });
                // A negative backend result stops the loop; columns added by earlier iterations
                // are not undone here.
                if (Db.Execute(statement, null) < 0)
                    return false;
            }
            return true;
        }

        /// <see cref="IDatabaseService.BulkDelete"/>
        public bool BulkDelete(string tableName, List<Dictionary<string, string>> where)
        {
            // The where list must be non-empty because its first row shapes the statement.
            if (String.IsNullOrWhiteSpace(tableName) || !where.Any())
                return false;

            // Only where[0] builds the clause, with parameters numbered from 0; later rows are
            // expected to carry the same keys, since only their values reach ExecuteBulk.
            string statement = "DELETE FROM " + tableName + SQLHelper.CreateWhereStatement(where[0], 0);
            // Success needs a positive result, unlike the schema methods below, which accept 0.
            return Db.ExecuteBulk(statement, SQLHelper.ExtractBulkValues(where)) > 0;
        }

        /// <see cref="IDatabaseService.BulkInsert"/>
        public bool BulkInsert(string tableName, List<Dictionary<string, string>> data)
        {
            if (String.IsNullOrWhiteSpace(tableName) || !data.Any())
                return false;

            // Column list and placeholder list both come from the first row: Item1 goes inside the
            // column parentheses, Item2 inside VALUES.
            Tuple<string, string> insertFragments = SQLHelper.PrepareInsertStatement(data[0]);
            string statement = "INSERT INTO " + tableName + " (" + insertFragments.Item1 + ") VALUES (" + insertFragments.Item2 + ")";
            return Db.ExecuteBulk(statement, SQLHelper.ExtractBulkValues(data)) > 0;
        }

        /// <see cref="IDatabaseService.BulkUpdate"/>
        public bool BulkUpdate(string tableName, List<Dictionary<string, string>> data, List<Dictionary<string, string>> where)
        {
            // Both lists need at least one row, since data[0] and where[0] shape the statement.
            if (String.IsNullOrWhiteSpace(tableName) || !data.Any() || !where.Any())
                return false;

            // The WHERE part is numbered from the count of placeholders in the SET part, so its
            // parameters follow the SET ones; ExtractBulkValues gets data before where to match
            // that order.
            string statement = "UPDATE " + tableName + " SET " + SQLHelper.CreateSetStatement(data[0]) + SQLHelper.CreateWhereStatement(where[0], SQLHelper.CountPreparedStatements(data[0]));
            return Db.ExecuteBulk(statement, SQLHelper.ExtractBulkValues(new List<List<Dictionary<string, string>>>() { data, where })) > 0;
        }

        /// <see cref="IDatabaseService.Create"/>
        public bool Create(string tableName, Dictionary<string, string> columns)
        {
            if (String.IsNullOrWhiteSpace(tableName) || !columns.Any())
                return false;

            // SQLHelper renders the name-to-type pairs inside a single CREATE TABLE.
            string statement = "CREATE TABLE " + tableName + " (" + SQLHelper.CreateColumnsStatement(columns) + ")";
            // Any non-negative result counts as success, so a schema statement reporting 0 changed
            // rows still returns true.
            return Db.Execute(statement, null) >= 0;
        }

        /// <see cref="IDatabaseService.Clear"/>
        public bool Clear(string tableName)
        {
            if (String.IsNullOrWhiteSpace(tableName))
                return false;

            // No WHERE clause, so every row is removed while the table itself stays.
            string statement = "DELETE FROM " + tableName;
            return Db.Execute(statement, null) >= 0;
        }

        /// <see cref="IDatabaseService.DatabaseName"/>
        public string DatabaseName()
        {
            return _dataBase;
        }

        /// <see cref="IDatabaseService.Delete"/>
        public bool Delete(string tableName, Dictionary<string, string> where)
        {
            if (String.IsNullOrWhiteSpace(tableName) || !where.Any())
                return false;

            // Parameters are numbered from 0, matching the values that ExtractValues lists from
            // the same dictionary.
            string statement = "DELETE FROM " + tableName + SQLHelper.CreateWhereStatement(where, 0);
            // Only a positive result counts as success, so a result of 0 returns false.
            return Db.Execute(statement, SQLHelper.ExtractValues(where)) > 0;
        }

        /// <see cref="IDatabaseService.Dispose"/>
        public void Dispose()
        {
            // Checks Opened first so Close is only called on a backend that reports itself open.
            if (Db.Opened())
                Db.Close();
        }

        /// <see cref="IDatabaseService.Drop"/>
        public bool Drop(string tableName)
        {
            if (String.IsNullOrWhiteSpace(tableName))
                return false;

            string statement = "DROP TABLE " + tableName;
            return Db.Execute(statement, null) >= 0;
        }

        /// <see cref="IDatabaseService.DropIndex"/>
        public bool DropIndex(string indexName)
        {
            if (String.IsNullOrWhiteSpace(indexName))
                return false;

            string statement = "DROP INDEX " + indexName;
            return Db.Execute(statement, null) >= 0;
        }

        /// <see cref="IDatabaseService.Exists"/>
        public bool Exists(string tableName)
        {
            if (String.IsNullOrWhiteSpace(tableName))
                return false;

            // Looks the name up in SQLite's sqlite_master catalog through parameter @0; that
            // catalog also lists indexes, views and triggers, so any object with that name counts.
            string statement = "SELECT name FROM sqlite_master WHERE name=@0";
            // True when at least one row comes back.
            return Db.ExecuteRead(statement, new List<string>() { tableName }).Count > 0;
        }

        /// <see cref="IDatabaseService.Index"/>
        public bool Index(string tableName, string indexName, List<string> columns)
        {
            if (String.IsNullOrWhiteSpace(tableName) || String.IsNullOrWhiteSpace(indexName) || !columns.Any())
                return false;

            // Uses the List<string> overload of CreateColumnsStatement, which takes plain column
            // names instead of the name-to-type pairs that CREATE TABLE uses.
            string statement = "CREATE INDEX " + indexName + " ON " + tableName + " (" + SQLHelper.CreateColumnsStatement(columns) + ")";
            return Db.Execute(statement, new List<string>()) >= 0;
        }

        /// <see cref="IDatabaseService.Insert"/>
        public bool Insert(string tableName, Dictionary<string, string> data)
        {
            if (String.IsNullOrWhiteSpace(tableName) || !data.Any())
                return false;

            // Column and placeholder fragments come from SQLHelper, and ExtractValues supplies the
            // matching values in the call below.
            Tuple<string, string> insertFragments = SQLHelper.PrepareInsertStatement(data);
            string statement = "INSERT INTO " + tableName + " (" + insertFragments.Item1 + ") VALUES (" + insertFragments.Item2 + ")";
            return Db.Execute(statement, SQLHelper.ExtractValues(data)) > 0;
        }

        /// <see cref="IDatabaseService.Pragma"/>
        public DatabaseBackendExecuteResults Pragma(string pragmaName)
        {
            if (String.IsNullOrWhiteSpace(pragmaName))
                return null;

            string statement = "PRAGMA " + pragmaName;
            return Db.ExecuteRead(statement, null);
        }

        /// <see cref="IDatabaseService.Select"/>
        public DatabaseBackendExecuteResults Select(string tableName, Dictionary<string, string> where)
        {
            if (String.IsNullOrWhiteSpace(tableName))
                return null;

            // The WHERE clause and its values both come from the same dictionary, numbered from 0.
            string statement = "SELECT * FROM " + tableName + SQLHelper.CreateWhereStatement(where, 0);
            return Db.ExecuteRead(statement, SQLHelper.ExtractValues(where));
        }

        /// <see cref="IDatabaseService.SelectCount"/>
        public long SelectCount(string tableName, Dictionary<string, string> where)
        {
            if (String.IsNullOrWhiteSpace(tableName))
                return 0;

            // The expression doubles as the key for reading the result row, so this text must
            // match the column name the backend reports.
            string selectColumn = "COUNT(*)";
            string statement = "SELECT " + selectColumn + " FROM " + tableName + SQLHelper.CreateWhereStatement(where, 0);
            DatabaseBackendExecuteResults result = Db.ExecuteRead(statement, SQLHelper.ExtractValues(where));
            return ExtractResultFromDatabaseExecuteResult(result, selectColumn);
        }

        /// <see cref="IDatabaseService.SelectSum"/>
        public long SelectSum(string tableName, string column, Dictionary<string, string> where)
        {
            if (String.IsNullOrWhiteSpace(tableName) || String.IsNullOrWhiteSpace(column))
                return 0;

            // E.g. column GameSize gives SUM(GameSize), which is also the key looked up in the
            // result row afterwards.
            string selectColumn = "SUM(" + column + ")";
            string statement = "SELECT " + selectColumn + " FROM " + tableName + SQLHelper.CreateWhereStatement(where, 0);
            DatabaseBackendExecuteResults result = Db.ExecuteRead(statement, SQLHelper.ExtractValues(where));
            return ExtractResultFromDatabaseExecuteResult(result, selectColumn);
        }

        /// <see cref="IDatabaseService.Update"/>
        public bool Update(string tableName, Dictionary<string, string> data, Dictionary<string, string> where)
        {
            if (String.IsNullOrWhiteSpace(tableName) || !data.Any())
                return false;

            // WHERE numbering starts after the SET placeholders, e.g. with one SET column the
            // first WHERE value takes the next number.
            string statement = "UPDATE " + tableName + " SET " + SQLHelper.CreateSetStatement(data) + SQLHelper.CreateWhereStatement(where, SQLHelper.CountPreparedStatements(data));

            // Values are listed in statement order, data first and then where, matching the
            // numbering above.
            List<string> values = SQLHelper.ExtractValues(data);
            values.AddRange(SQLHelper.ExtractValues(where));
            return Db.Execute(statement, values) > 0;
        }

        /// <see cref="IDatabaseService.Vacuum"/>
        public bool Vacuum()
        {
            string statement = "VACUUM";
            // VACUUM rebuilds the SQLite database file; any non-negative result is success.
            return Db.Execute(statement, null) >= 0;
        }

        /// <summary>
        /// Reads the first row's value under resultKey as a long; no rows, or no such key, gives 0.
        /// </summary>
        private long ExtractResultFromDatabaseExecuteResult(DatabaseBackendExecuteResults result, string resultKey)
        {
            long count = 0;
            if (result.Count > 0 && result[0].ContainsKey(resultKey))
            {
                var d = result[0][resultKey];

                // A blank value becomes 0 instead of reaching Convert.ToInt64, which throws on
                // empty text; a value of "42" gives 42.
                if (String.IsNullOrWhiteSpace(d))
                    count = 0;
                else
                    count = Convert.ToInt64(d);
            }
            return count;
        }
    }
}
