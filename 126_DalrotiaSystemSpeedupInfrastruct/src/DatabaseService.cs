// The IDatabaseService that the host registers (101 Module) and no SystemSpeedup file declares: SQL built
// with SQLHelper, values always passed as parameters, run through the registered IDatabaseBackend.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Infrastructure.Database
{
    /// <summary>
    /// Db is filled in by Unity through property injection and must be set before Initialize or any
    /// query runs.
    /// </summary>
    public class DatabaseService : IDatabaseService, IDisposable
    {
        /// <summary>
        /// Stays empty until Initialize receives a non-blank name.
        /// </summary>
        private string _dataBase = string.Empty;

        [Dependency]
        public IDatabaseBackend Db { get; set; }

        public void Initialize(string dataBase)
        {
            // A blank name is ignored: Db is not opened and the old name is kept.
            if (string.IsNullOrWhiteSpace(dataBase))
                return;
            _dataBase = dataBase;
            Db.Open(dataBase);
        }

        public string DatabaseName() => _dataBase;

        /// <summary>
        /// start is the number of placeholders already used before the WHERE clause. Update and the
        /// bulk updates pass the SET clause's count here so that the numbering carries on.
        /// </summary>
        private static string Where(Dictionary<string, string> where, int start = 0) => SQLHelper.CreateWhereStatement(where, start);

        private static List<string> Values(Dictionary<string, string> data) => SQLHelper.ExtractValues(data);

        /// <summary>First column of the first row as a number; 0 when there is none (SUM over no rows).</summary>
        private long Scalar(string query, List<string> args)
        {
            var rows = Db.ExecuteRead(query, args);
            var value = rows.Count > 0 ? rows[0].Values.FirstOrDefault() : null;
            // A value that is not numeric makes Convert.ToInt64 throw instead of returning 0.
            return string.IsNullOrWhiteSpace(value) ? 0 : Convert.ToInt64(value);
        }

        public bool Insert(string tableName, Dictionary<string, string> data)
        {
            // Only the table name is put straight into the SQL; the values are always bound as
            // parameters. Success means at least one row was written.
            if (string.IsNullOrWhiteSpace(tableName) || !data.Any())
                return false;
            var insert = SQLHelper.PrepareInsertStatement(data);
            return Db.Execute($"INSERT INTO {tableName} ({insert.Item1}) VALUES ({insert.Item2})", Values(data)) > 0;
        }

        public bool BulkInsert(string tableName, List<Dictionary<string, string>> data)
        {
            if (string.IsNullOrWhiteSpace(tableName) || !data.Any())
                return false;
            // The column list and placeholders come from data[0] alone, and every row in the batch
            // is bound against that one statement.
            var insert = SQLHelper.PrepareInsertStatement(data[0]);
            return Db.ExecuteBulk($"INSERT INTO {tableName} ({insert.Item1}) VALUES ({insert.Item2})", SQLHelper.ExtractBulkValues(data)) > 0;
        }

        public DatabaseBackendExecuteResults Select(string tableName, Dictionary<string, string> where) =>
            string.IsNullOrWhiteSpace(tableName) ? null : Db.ExecuteRead($"SELECT * FROM {tableName}{Where(where)}", Values(where));

        public DatabaseBackendExecuteResults CustomSelect(string query, List<string> args) =>
            string.IsNullOrWhiteSpace(query) ? null : Db.ExecuteRead(query, args);

        public DatabaseBackendExecuteResults SelectRange(string tableName, Dictionary<string, string> where, string orderBy = "Id", string orderSort = "Asc", int limit = -1, int offset = -1)
        {
            if (string.IsNullOrWhiteSpace(tableName))
                return null;
            // orderBy and orderSort are put into the SQL as given. COLLATE NOCASE makes text sort
            // without regard to case.
            var query = $"SELECT * FROM {tableName}{Where(where)} ORDER BY {orderBy} COLLATE NOCASE {orderSort}";
            // Limit 50 with offset 100 appends " LIMIT 50 OFFSET 100". A limit of 0 or less adds
            // neither part, so any offset is then dropped.
            if (limit > 0)
                query += " LIMIT " + limit + (offset > 0 ? " OFFSET " + offset : "");
            return Db.ExecuteRead(query, Values(where));
        }

        public DatabaseBackendExecuteResults SelectDistinct(string tableName, string column, Dictionary<string, string> where) =>
            string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(column) ? null
                : Db.ExecuteRead($"SELECT DISTINCT {column} FROM {tableName}{Where(where)}", Values(where));

        public long SelectSum(string tableName, string column, Dictionary<string, string> where) =>
            string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(column) ? 0
                : Scalar($"SELECT SUM({column}) FROM {tableName}{Where(where)}", Values(where));

        public long SelectCount(string tableName, Dictionary<string, string> where) =>
            string.IsNullOrWhiteSpace(tableName) ? 0 : Scalar($"SELECT COUNT(*) FROM {tableName}{Where(where)}", Values(where));

        public DatabaseBackendExecuteResults SelectInnerJoin(string tableName, string joinTableName, Dictionary<string, string> joinon, Dictionary<string, string> where) =>
            string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(joinTableName) || !joinon.Any() ? null
                : Db.ExecuteRead($"SELECT {tableName}.* FROM {tableName} INNER JOIN {joinTableName} ON {SQLHelper.CreateOnStatement(joinon)}{Where(where)}", Values(where));

        /// <summary>Counts and file sizes of the checked and of all items of a subcategory.</summary>
        public ScannerSubcategorySummary GetSubcategorySummary(string tableName, Dictionary<string, string> where)
        {
            if (string.IsNullOrWhiteSpace(tableName))
                return null;
            // Copies are made so the caller's dictionary is left as it was. The indexer replaces
            // any UserChecked value the caller supplied.
            var isChecked = new Dictionary<string, string>(where) { ["UserChecked"] = "1" };
            var unchecked_ = new Dictionary<string, string>(where) { ["UserChecked"] = "0" };
            long Count(Dictionary<string, string> w) => Scalar($"SELECT COUNT(*) FROM {tableName}{Where(w)}", Values(w));
            // a results table that keeps no sizes (the registry's: its items count 0 bytes) answers its counts
            var sized = Db.ExecuteRead($"PRAGMA table_info({tableName})", null).Any(column => column["name"] == "FileSize");
            long Size(Dictionary<string, string> w) => sized ? Scalar($"SELECT SUM(FileSize) FROM {tableName}{Where(w)}", Values(w)) : 0;
            var checkedCount = Count(isChecked);
            var checkedSize = Size(isChecked);
            // With 3 checked items of 300 bytes and 2 unchecked items of 200 bytes, the result is
            // CheckedCount 3, CheckedSize 300, AchievableCount 5 and AchievableSize 500. Rows
            // whose UserChecked is neither 0 nor 1 appear in no figure.
            return new ScannerSubcategorySummary
            {
                CheckedCount = checkedCount,
                CheckedSize = checkedSize,
                AchievableCount = checkedCount + Count(unchecked_),
                AchievableSize = checkedSize + Size(unchecked_),
            };
        }

        /// <summary>
        /// The DDL and DELETE methods treat a result of 0 as success, since such statements can
        /// affect no rows. Insert, Update and Delete require more than 0.
        /// </summary>
        public bool Create(string tableName, Dictionary<string, string> columns) =>
            !string.IsNullOrWhiteSpace(tableName) && columns.Any()
            && Db.Execute($"CREATE TABLE {tableName} ({SQLHelper.CreateColumnsStatement(columns)})", null) >= 0;

        public bool Clear(string tableName) =>
            !string.IsNullOrWhiteSpace(tableName) && Db.Execute($"DELETE FROM {tableName}", null) >= 0;

        /// <summary>Deletes the matching rows; an empty filter deletes nothing (Clear empties a table).</summary>
        public bool Delete(string tableName, Dictionary<string, string> where) =>
            !string.IsNullOrWhiteSpace(tableName) && where.Any()
            && Db.Execute($"DELETE FROM {tableName}{Where(where)}", Values(where)) > 0;

        /// <summary>
        /// The WHERE shape comes from where[0] only, and each later filter is bound against it.
        /// </summary>
        public bool BulkDelete(string tableName, List<Dictionary<string, string>> where) =>
            !string.IsNullOrWhiteSpace(tableName) && where.Any()
            && Db.ExecuteBulk($"DELETE FROM {tableName}{Where(where[0])}", SQLHelper.ExtractBulkValues(where)) > 0;

        public bool Update(string tableName, Dictionary<string, string> data, Dictionary<string, string> where)
        {
            if (string.IsNullOrWhiteSpace(tableName) || !data.Any())
                return false;
            // The SET values come first and the WHERE values after them, in the same order as the
            // placeholder numbering. For example, data {A, B} and where {Id} bind [a, b, id].
            var values = Values(data);
            values.AddRange(Values(where));
            return Db.Execute($"UPDATE {tableName} SET {SQLHelper.CreateSetStatement(data)}{Where(where, SQLHelper.CountPreparedStatements(data))}", values) > 0;
        }

        /// <summary>
        /// The statement is shaped by data[0] and where[0]; both lists are handed to
        /// ExtractBulkValues together.
        /// </summary>
        public bool BulkUpdate(string tableName, List<Dictionary<string, string>> data, List<Dictionary<string, string>> where) =>
            !string.IsNullOrWhiteSpace(tableName) && data.Any() && where.Any()
            && Db.ExecuteBulk($"UPDATE {tableName} SET {SQLHelper.CreateSetStatement(data[0])}{Where(where[0], SQLHelper.CountPreparedStatements(data[0]))}",
                SQLHelper.ExtractBulkValues(new List<List<Dictionary<string, string>>> { data, where })) > 0;

        /// <summary>Updates the rows that match and inserts those that don't.</summary>
        public bool BulkUpdateInsert(string tableName, List<Dictionary<string, string>> data, List<Dictionary<string, string>> where)
        {
            if (string.IsNullOrWhiteSpace(tableName) || !data.Any() || !where.Any())
                return false;
            // The offset counts data[0]'s values. Both statements below bind those values first,
            // so whereSql's numbering fits each of them.
            var whereSql = Where(where[0], SQLHelper.CountPreparedStatements(data[0]));
            // OR IGNORE skips a row whose update would break a constraint, so the rest of the
            // batch still runs. The result count is not checked.
            Db.ExecuteBulk($"UPDATE OR IGNORE {tableName} SET {SQLHelper.CreateSetStatement(data[0])}{whereSql}",
                SQLHelper.ExtractBulkValues(new List<List<Dictionary<string, string>>> { data, where }));
            var insert = SQLHelper.PrepareInsertStatement(data[0]);
            // Runs after the update. SELECT ... WHERE NOT EXISTS inserts a row only when nothing
            // matches its filter, so rows that were just updated are left alone.
            Db.ExecuteBulk($"INSERT INTO {tableName} ({insert.Item1}) SELECT {insert.Item2} WHERE NOT EXISTS (SELECT 1 FROM {tableName}{whereSql})",
                SQLHelper.ExtractBulkValues(data, where));
            // Once the arguments pass the checks, this returns true whatever the two statements
            // did.
            return true;
        }

        public bool Exists(string tableName) =>
            !string.IsNullOrWhiteSpace(tableName) && Db.ExecuteRead("SELECT name FROM sqlite_master WHERE name=@0", new List<string> { tableName }).Count > 0;

        public bool Index(string tableName, string indexName, List<string> columns) =>
            !string.IsNullOrWhiteSpace(tableName) && !string.IsNullOrWhiteSpace(indexName) && columns.Any()
            && Db.Execute($"CREATE INDEX {indexName} ON {tableName} ({SQLHelper.CreateColumnsStatement(columns)})", new List<string>()) >= 0;

        public bool Drop(string tableName) =>
            !string.IsNullOrWhiteSpace(tableName) && Db.Execute($"DROP TABLE {tableName}", null) >= 0;

        public bool Alter(string tableName, Dictionary<string, string> columns) =>
            !string.IsNullOrWhiteSpace(tableName) && columns.Any()
            && Db.Execute($"ALTER TABLE {tableName} ADD COLUMN {SQLHelper.CreateColumnsStatement(columns)}", null) >= 0;

        public DatabaseBackendExecuteResults Pragma(string pragmaName) =>
            string.IsNullOrWhiteSpace(pragmaName) ? null : Db.ExecuteRead($"PRAGMA {pragmaName}", null);

        public bool DropIndex(string indexName) =>
            !string.IsNullOrWhiteSpace(indexName) && Db.Execute($"DROP INDEX {indexName}", null) >= 0;

        public bool Vacuum() => Db.Execute("VACUUM", null) >= 0;

        /// <summary>
        /// Closes only an open backend. Db is null afterwards, so calling Dispose again does
        /// nothing, but any query now throws.
        /// </summary>
        public void Dispose()
        {
            if (Db != null && Db.Opened())
                Db.Close();
            Db = null;
        }
    }
}
