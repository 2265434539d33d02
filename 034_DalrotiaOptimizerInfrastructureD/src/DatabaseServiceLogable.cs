/*
 * Wraps a DatabaseService and forwards every IDatabaseService call to it, first recording the call
 * in an in-memory text log. Logging is active only between StartLog and EndLog. While _log is
 * null, each Log helper returns at once and calls pass straight through. Each call opens one entry
 * via LogAction, and the LogTable, LogParam and LogData calls that follow append tab-separated
 * fields to that latest entry, so the action must be logged before its details. EndLog joins the
 * entries into one string and turns logging off again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dalrotia.Optimizer.Infrastructure.Database
{
    public class DatabaseServiceLogable : IDatabaseService, IDisposable
    {
        /// <summary>
        /// The wrapped service that does the actual work; this class adds nothing besides logging.
        /// </summary>
        private readonly DatabaseService _db = new DatabaseService();
        /// <summary>
        /// One StringBuilder per logged call; null means logging is off.
        /// </summary>
        private List<StringBuilder> _log;

        /// <summary>
        /// Unity injects the backend through this property, and the value is stored on the inner
        /// service rather than in this class.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency]
        public IDatabaseBackend Db
        {
            get { return _db.Db; }
            set { _db.Db = value; }
        }
        public void StartLog()
        {
			// Calling this again replaces any earlier list, discarding entries that EndLog has not
			// yet collected.
			_log = new List<StringBuilder>();
			
        }

        /// <summary>
        /// Must follow StartLog, because with _log null the Select call throws. Each entry is
        /// prefixed with a newline, so entries "A" and "B" give "\nA\nB", with a leading newline.
        /// </summary>
        public string EndLog()
        {
            var all = string.Empty;

            var outputLog = _log.Select(l => l.ToString());

            foreach (var line in outputLog)
            {
                all = all + "\n" + line;
            }

			// Clearing the list switches logging off, so later calls go unrecorded until StartLog
			// runs again.
			_log = null;

            return all;
        }

        private void LogAction(string action)
        {
            if(_log == null)
                return;

            // Starts a new entry stamped with local time to the millisecond, e.g. "14:03:07.125
            // Action:Insert". The other helpers append to whichever entry was added last.
            _log.Add(new StringBuilder(DateTime.Now.ToString("HH:mm:ss.fff") + " Action:" + action));
        }

        private void LogTable(string table)
        {
            if (_log == null)
                return;

            // Last() throws on an empty list, so this relies on LogAction having run first, as
            // every caller here does. Entries are never null, since LogAction always adds a new
            // builder.
            if(_log.Last() != null)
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
        /// Int overload used for limit and offset, so the default -1 is logged as "limit:-1".
        /// </summary>
        private void LogParam(string paramName, int paramValue)
        {
            if (_log == null)
                return;

            if (_log.Last() != null)
                _log.Last().Append("\t" + paramName + ":" + paramValue);
        }
        
        private void LogData(string title, List<string> data)
        {
            if (_log == null)
                return;

            // LastOrDefault gives null on an empty list, and then nothing is written.
            var log = _log.LastOrDefault();

            if (log != null)
            {
                log.Append("\t" + title + ":");
                foreach (var v in data)
                {
                    // Each value is followed by ";", including the last, so ["a","b"] gives
                    // "\tcolumns:a;b;".
                    log.Append(v+";");
                }
            }
        }

        private void LogData(string title, Dictionary<string, string> data)
        {
            if (_log == null)
                return;
            
            var log = _log.LastOrDefault();

            if (log != null)
            {
                log.Append("\t" + title + ":");
                // Each pair is written as "key,value;", so {Id:5} gives "\twhere:Id,5;".
                foreach (var v in data.Select(entry => entry.Key.ToString() + "," + entry.Value.ToString()))
                {
                    log.Append(v + ";");
                }
            }
        }

        private void LogData(string title, List<Dictionary<string, string>> data)
        {
            if (_log == null)
                return;

            var log = _log.LastOrDefault();

            if (log != null)
            {
                log.Append("\t" + title + ":");

                // Each row starts with its own tab, so rows {Id:1},{Id:2} give
                // "\twhere:\tId,1;\tId,2;".
                foreach (var d in data)
                {
                    log.Append("\t");

                    foreach (var v in d.Select(entry2 => entry2.Key.ToString() + "," + entry2.Value.ToString()))
                    {
                        log.Append(v + ";");
                    }
                }
            }
        }

        
        /// <summary>
        /// Each public method below follows the same pattern: one action entry, then the table and
        /// arguments in parameter order, then the call to the inner service, whose result is
        /// returned unchanged.
        /// </summary>
        public bool Alter(string tableName, Dictionary<string, string> columns)
        {
            LogAction("Alter");
            LogTable(tableName);
            LogData("columns", columns);

            return _db.Alter(tableName, columns);
        }

        public bool BulkDelete(string tableName, List<Dictionary<string, string>> where)
        {           
            LogAction("BulkDelete");
            LogTable(tableName);
            LogData("where", where);

            return _db.BulkDelete(tableName, where);
        }

        public bool BulkInsert(string tableName, List<Dictionary<string, string>> data)
        {
            LogAction("BulkInsert");
            LogTable(tableName);
            LogData("data", data);

            return _db.BulkInsert(tableName, data);
        }

        /// <summary>
        /// data and where are logged as two separate fields on the same entry, with data first.
        /// </summary>
        public bool BulkUpdate(string tableName, List<Dictionary<string, string>> data, List<Dictionary<string, string>> where)
        {
            LogAction("BulkUpdate");
            LogTable(tableName);
            LogData("data", data);
            LogData("where", where);

            return _db.BulkUpdate(tableName, data, where);
        }

        public bool BulkUpdateInsert(string tableName, List<Dictionary<string, string>> data, List<Dictionary<string, string>> where)
        {
            LogAction("BulkUpdateInsert");
            LogTable(tableName);
            LogData("data", data);
            LogData("where", where);

            return _db.BulkUpdateInsert(tableName, data, where);
        }

        public bool Clear(string tableName)
        {
            LogAction("Clear");
            LogTable(tableName);

            return _db.Clear(tableName);
        }

        public bool Create(string tableName, Dictionary<string, string> columns)
        {
            LogAction("Create");
            LogTable(tableName);
            LogData("columns", columns);

            return _db.Create(tableName, columns);
        }

        /// <summary>
        /// Not logged; the name is only passed through.
        /// </summary>
        public string DatabaseName()
        {
            return _db.DatabaseName();
        }

        public bool Delete(string tableName, Dictionary<string, string> where)
        {
            LogAction("Delete");
            LogTable(tableName);
            LogData("where", where);

            return _db.Delete(tableName, where);
        }

        /// <summary>
        /// Recorded before the inner service is disposed, and only while StartLog is active.
        /// </summary>
        public void Dispose()
        {
            LogAction("Dispose");

            _db.Dispose();
        }

        public bool Drop(string tableName)
        {
            LogAction("Drop");
            LogTable(tableName);

            return _db.Drop(tableName);
        }

        public bool DropIndex(string indexName)
        {
            LogAction("DropIndex");
            LogParam("indexName", indexName);

            return _db.DropIndex(indexName);
        }

        public bool Exists(string tableName)
        {
            LogAction("Exists");
            LogTable(tableName);

            return _db.Exists(tableName);
        }

        public bool Index(string tableName, string indexName, List<string> columns)
        {
            LogAction("Index");
            LogTable(tableName);
            LogParam("indexName", indexName);
            LogData("columns", columns);

            return _db.Index(tableName, indexName, columns);
        }

        public void Initialize(string dataBase)
        {
            LogAction("Initialize");
            LogParam("dataBase", dataBase);

            _db.Initialize(dataBase);
        }

        public bool Insert(string tableName, Dictionary<string, string> data)
        {
            LogAction("Insert");
            LogTable(tableName);
            LogData("data", data);

            return _db.Insert(tableName, data);
        }

        public DatabaseBackendExecuteResults Pragma(string pragmaName)
        {
            LogAction("Pragma");
            LogParam("pragmaName", pragmaName);

            return _db.Pragma(pragmaName);
        }

        public DatabaseBackendExecuteResults Select(string tableName, Dictionary<string, string> where)
        {
            LogAction("Select");
            LogTable(tableName);
            LogData("where", where);

            return _db.Select(tableName, where);
        }

        public DatabaseBackendExecuteResults CustomSelect(string query, List<string> args)
        {
            LogAction("CustomSelect");
            // The query is logged as a second action entry, so the args are appended to that entry
            // rather than to "CustomSelect".
            LogAction("Query: " + query);
            LogData("args", args);

            return _db.CustomSelect(query, args);
        }

        public DatabaseBackendExecuteResults SelectRange(string tableName, Dictionary<string, string> where, string orderBy = "Id", string orderSort = "Asc", int limit = -1, int offset = -1)
        {
            // Logged under the action name "Select", so in the log it differs from Select only by
            // the order, sort, limit and offset fields that follow.
            LogAction("Select");
            LogTable(tableName);
            LogData("where", where);
            LogParam("order by", orderBy);
            LogParam("orderSort", orderSort);
            LogParam("limit", limit);
            LogParam("offset", offset);

            return _db.SelectRange(tableName, where, orderBy, orderSort, limit, offset);
        }

        public long SelectCount(string tableName, Dictionary<string, string> where)
        {
            LogAction("SelectCount");
            LogTable(tableName);
            LogData("where", where);

            return _db.SelectCount(tableName, where);
        }

        public DatabaseBackendExecuteResults SelectDistinct(string tableName, string column, Dictionary<string, string> where)
        {
            LogAction("SelectDistinct");
            LogTable(tableName);
            LogParam("column", column);
            LogData("where", where);

            return _db.SelectDistinct(tableName, column, where);
        }

        public DatabaseBackendExecuteResults SelectInnerJoin(string tableName, string joinTableName, Dictionary<string, string> joinon, Dictionary<string, string> where)
        {
            LogAction("SelectInnerJoin");
            LogTable(tableName);
            LogParam("joinTableName", joinTableName);
            LogData("joinon", joinon);
            LogData("where", where);

            return _db.SelectInnerJoin(tableName, joinTableName, joinon, where);
        }

        public long SelectSum(string tableName, string column, Dictionary<string, string> where)
        {
            LogAction("SelectSum");
            LogTable(tableName);
            LogParam("column", column);
            LogData("where", where);

            return _db.SelectSum(tableName, column, where);
        }

        public bool Update(string tableName, Dictionary<string, string> data, Dictionary<string, string> where)
        {
            LogAction("Update");
            LogTable(tableName);
            LogData("data", data);
            LogData("where", where);

            return _db.Update(tableName, data, where);
        }

        /// <summary>
        /// Takes no table or parameters, so the entry holds only the timestamp and action.
        /// </summary>
        public bool Vacuum()
        {
            LogAction("Vacuum");

            return _db.Vacuum();
        }


        public ScannerSubcategorySummary GetSubcategorySummary(string tableName, Dictionary<string, string> where)
        {
            LogAction("GetSubcategorySummary");
            LogTable(tableName);
            LogData("where", where);

            return _db.GetSubcategorySummary(tableName, where);
        }
    }
}
