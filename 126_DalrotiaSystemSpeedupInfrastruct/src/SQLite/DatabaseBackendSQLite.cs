/*
 * Runs SQL against one SQLite file through a single shared connection, binding string arguments to
 * @0, @1, and so on. Open and Close take the write side of a reader-writer lock, while
 * ExecuteRead, Execute and ExecuteBulk take the read side, so statements may overlap each other
 * but not a reopen or close. Each statement is further serialized by locking on the connection
 * object through the extension methods here. Every execute method first calls CheckConnection,
 * which can reopen the stored path a bounded number of times and otherwise throws. Opening creates
 * a missing file, and a file that SQLite reports as corrupt or not a database is deleted and
 * recreated before one more attempt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Infrastructure.Database.SQLite
{
    /// <summary>
    /// Wraps execution in a Monitor lock on the command's connection; Monitor locks are reentrant,
    /// so calling these while the same thread already holds lock(Connection), as ExecuteRead and
    /// ExecuteBulk do, does not block.
    /// </summary>
    public static class SQLiteCommandExtension
    {
        public static SQLiteDataReader ExecuteReaderLocked(this SQLiteCommand command)
        {
            lock (command.Connection)
            {
                return command.ExecuteReader();
            }
        }

        public static int ExecuteNonQueryLocked(this SQLiteCommand command)
        {
            lock (command.Connection)
            {
                return command.ExecuteNonQuery();
            }
        }
    }

    public static class SQLiteConnectionExtension
    {
        /// <summary>
        /// Returns null instead of throwing when a transaction cannot be started; ExecuteBulk
        /// checks for null and then runs no rows.
        /// </summary>
        public static SQLiteTransaction BeginTransactionLocked(this SQLiteConnection connection)
        {
            try
            {
                lock (connection)
                {
                    return connection.BeginTransaction();
                }
            }
            catch
            {
                return null;
            }
        }
    }

    public static class SQLiteTransactionExtension
    {
        /// <summary>
        /// A commit failure is passed on to the caller; ExecuteBulk catches it and returns 0.
        /// </summary>
        public static void CommitLocked(this SQLiteTransaction transaction)
        {
            try
            {
                lock (transaction.Connection)
                {
                    transaction.Commit();
                }
            }
            catch
            {
                throw;
            }
        }
    }

    public class DatabaseBackendSQLite : IDatabaseBackend
    {
        /// <summary>
        /// Retry bound for CheckConnection: reopening is tried only while _tryOpenCount is at most
        /// 3.
        /// </summary>
        private const int MaxOpenRetries = 3;

        /// <summary>
        /// Null means closed; Opened() tests only this field, not the connection's State.
        /// </summary>
        public SQLiteConnection Connection;
        /// <summary>
        /// Counts Connect attempts since the last successful one and is reset to 0 on success.
        /// </summary>
        private int _tryOpenCount;
        private SQLiteErrorCode _lastOpenError = SQLiteErrorCode.Ok;

        private SQLiteCommand CreatePreparedCommand(string query, List<string> args)
        {
            var command = new SQLiteCommand(query, Connection);
            UpdatePreparedParameters(command, args);

            return command;
        }

        private void UpdatePreparedParameters(SQLiteCommand command, List<string> args)
        {
            if (args != null && args.Any())
            {
                command.Parameters.Clear();
                for (var i = 0; i < args.Count; i++)
                {
                    command.Parameters.Add(SQLHelper.PrepTag + i.ToString(), DbType.String).Value = args[i];
                }
            }
        }
        /// <summary>
        /// The ArgumentException for a blank path is thrown inside Connect's try block, so it is
        /// logged and recorded as a generic error rather than escaping.
        /// </summary>
        private string GetConnectionString()
        {
            if (string.IsNullOrWhiteSpace(_databasePath))
                throw new ArgumentException("Unspecified database name");

            var builder = new SQLiteConnectionStringBuilder
            {
                DataSource = _databasePath,
                DateTimeFormat = SQLiteDateFormats.ISO8601,
                JournalMode = SQLiteJournalModeEnum.Wal,
                Pooling = false,
            };
            return builder.ToString();
        }

        /// <summary>
        /// Must run after Connection.Open, since it executes a statement on the open connection.
        /// </summary>
        private void ApplyPragmas()
        {
            using (var pragma = new SQLiteCommand(Connection))
            {
                pragma.CommandText = "PRAGMA journal_mode=WAL";
                pragma.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true at once, without counting an attempt, when a connection already exists. The
        /// report flag controls whether a failure also produces an error report; OpenInternal
        /// passes true only for the attempt after recreating the file.
        /// </summary>
        private bool Connect(bool report)
        {
            if (Opened()) // avoid already opened connections
                return true;

            // Clears a read-only attribute first; if that fails, only a warning is logged and the
            // open is still attempted.
            EnsureFileIsWritable(_databasePath);

            ++_tryOpenCount;
            try
            {
                Connection = new SQLiteConnection(GetConnectionString());
                Connection.Open();

                ApplyPragmas();
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Database,
                    "Can not open connection to db " + _databasePath + " (" + ex.Message + ")");
                if (report)
                {
                    CommonFunctions.CreateErrorReport(ex, "SystemSpeedup", true);
                }

                // A null Connection is what Opened() treats as closed; OpenInternal uses the
                // stored error code to decide whether to rebuild the file.
                _lastOpenError = ex is SQLiteException sqliteError ? sqliteError.ResultCode : SQLiteErrorCode.Error;
                Connection = null;
            }
            var result = Connection != null;
            if (result)
            {
                _tryOpenCount = 0;
            }
            return result;
        }

        /// <summary>
        /// Returns false when a connection already exists, so Open on an open backend reports
        /// false.
        /// </summary>
        private bool OpenInternal(string path)
        {
            if (!Opened())
            {
                if (!File.Exists(path))
                {
                    CreateDatabaseFile(path);
                }

                _databasePath = path;
                _lastOpenError = SQLiteErrorCode.Ok;
                if (!Connect(false))
                {
                    // Only Corrupt and NotADb lead to recreation; any other error, such as a
                    // locked or inaccessible file, returns false and leaves the file untouched.
                    if (_lastOpenError != SQLiteErrorCode.Corrupt && _lastOpenError != SQLiteErrorCode.NotADb)
                    {
                        return false;
                    }
                    Log.Error(LogModule.Database, "Could not open db connection, recreating db...");

                    // A damaged file is deleted and recreated empty, so its previous data is lost.
                    RecreateDatabaseFile(path);

                    _databasePath = path;

                    return Connect(true);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the write lock so no read or execute is in flight while the Connection field is
        /// replaced.
        /// </summary>
        public bool Open(string path)
        {
            using (new WriteGuard(_connectionLock))
            {
                return OpenInternal(path);
            }
        }

        /// <summary>
        /// A creation failure is only logged; the following Connect then fails and records its own
        /// error.
        /// </summary>
        private void CreateDatabaseFile(string dataBase)
        {
            try
            {
                SQLiteConnection.CreateFile(dataBase);
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Database,
                    "Can not create db file " + dataBase + " (" + ex.Message + ")");
            }
        }

        private void EnsureFileIsWritable(string dataBase)
        {
            try
            {
                var attributes = File.GetAttributes(dataBase);
                if ((attributes & FileAttributes.ReadOnly) != 0)
                {
                    File.SetAttributes(dataBase, FileAttributes.Normal);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Database,
                    "Can not make db file " + dataBase + " writable (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// If the delete throws, the create step is skipped and the failure is only logged; the
        /// next Connect then reports its own error.
        /// </summary>
        private void RecreateDatabaseFile(string dataBase)
        {
            try
            {
                File.Delete(dataBase);
                CreateDatabaseFile(dataBase);
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.Database,
                    "Can not recreate db file " + dataBase + " (" + ex.Message + ")");
            }
        }

        /// <summary>
        /// Example: with _tryOpenCount at 3, one more OpenInternal is allowed; if it fails, the
        /// count becomes 4 and later calls throw without trying. An empty stored path also skips
        /// the retry. The InvalidOperationException is raised before the callers' try blocks, so it
        /// reaches their callers.
        /// </summary>
        private bool CheckConnection()
        {
            if (Opened())
                return true;

            if (_tryOpenCount <= MaxOpenRetries &&
                !string.IsNullOrEmpty(_databasePath) &&
                OpenInternal(_databasePath))
            {
                return true;
            }

            var error = "Connection to db not opened yet: " + _databasePath;
            Log.Error(LogModule.Database, error);
            var exc = new InvalidOperationException(error);
            CommonFunctions.CreateErrorReport(exc, "SystemSpeedup", true);
            throw exc;
        }

        /// <summary>
        /// Each row becomes an item mapping column name to string value. A failing query or read
        /// yields an empty result, which looks the same as a query that matched no rows.
        /// </summary>
        public DatabaseBackendExecuteResults ExecuteRead(string query, List<string> args)
        {
            using (new ReadGuard(_connectionLock))
            {
                CheckConnection();
                using (var command = CreatePreparedCommand(query, args))
                {
                    try
                    {
                        var results = new DatabaseBackendExecuteResults();

                        // The lock covers the whole read loop, not only ExecuteReader, so no other
                        // statement uses the connection while rows are being consumed.
                        lock (Connection)
                        using (var reader = command.ExecuteReaderLocked())
                        {
                            if (reader != null)
                            {
                                var fieldCount = reader.FieldCount;
                                if (fieldCount > 0)
                                {
                                    while (reader.Read())
                                    {
                                        var result = new DatabaseBackendExecuteResultItem(fieldCount);
                                        for (var i = 0; i < fieldCount; i++)
                                        {
                                            // Read returns rows represented with inner types. For instance a DATETIME will be a DATETIM type, 
                                            // Converting this to a string based on local date time customs will create canonization problems.
                                            if (reader.GetFieldType(i) == typeof(DateTime))
                                            {
                                                result.Add(reader.GetName(i), reader.GetString(i));
                                            }
                                            else
                                            {
                                                // Other values are formatted with ToString; a NULL
                                                // column comes through as DBNull, which formats as
                                                // an empty string.
                                                result.Add(reader.GetName(i), reader.GetValue(i).ToString());
                                            }
                                        }

                                        results.Add(result);
                                    }
                                }

                                reader.Close();
                            }
                        }

                        return results;
                    }
                    catch (Exception)
                    {
                        return new DatabaseBackendExecuteResults();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the changed row count reported by ExecuteNonQuery for the single statement.
        /// </summary>
        public int Execute(string query, List<string> args)
        {
            using (new ReadGuard(_connectionLock))
            {
                CheckConnection();
                using (var command = CreatePreparedCommand(query, args))
                {
                    try
                    {
                        return command.ExecuteNonQueryLocked();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    // -1 is returned on failure, so it is not taken for a statement that changed
                    // no rows.
                    return -1;
                }
            }
        }

        /// <summary>
        /// Runs the query once per inner list inside one transaction and returns the summed change
        /// counts; for example, three rows that each change two rows return 6. The command starts
        /// with no parameters, and each row's values are bound just before it runs.
        /// </summary>
        public int ExecuteBulk(string query, List<List<string>> args)
        {
            using (new ReadGuard(_connectionLock))
            {
                CheckConnection();
                // The connection lock is held for the entire batch, so no other statement can
                // interleave with the transaction.
                lock (Connection)
                using (var command = CreatePreparedCommand(query, new List<string>()))
                using (var transaction = Connection.BeginTransactionLocked())
                {
                    try
                    {
                        var result = 0;
                        // Without a transaction no row is run and 0 is returned.
                        if (transaction != null)
                        {
                            foreach (var item in args)
                            {
                                try
                                {
                                    // A failing row ends the batch: its error goes on to the
                                    // catch below, so the transaction is disposed uncommitted
                                    // (rolled back) and 0 is returned.
                                    UpdatePreparedParameters(command, item);
                                    result += command.ExecuteNonQueryLocked();
                                }
                                catch (Exception)
                                {
                                    throw;
                                }
                            }

                            transaction.CommitLocked();
                        }

                        return result;
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns false if there was no connection; afterwards Opened() is false and Open may be
        /// called again.
        /// </summary>
        public bool Close()
        {
            using (new WriteGuard(_connectionLock))
            {
                if (Opened())
                {
                    Connection.Close();
                    Connection.Dispose();
                    Connection = null;
                    return true;
                }

                return false;
            }
        }

        public bool Opened()
        {
            return Connection != null;
        }

        /// <summary>
        /// Stays empty until OpenInternal sets it, and an empty path keeps CheckConnection from
        /// reopening.
        /// </summary>
        private string _databasePath = String.Empty;
        /// <summary>
        /// Its write side guards replacement of Connection against statements in flight, which hold
        /// the read side.
        /// </summary>
        private readonly ReaderWriterLockSlim _connectionLock = new ReaderWriterLockSlim();
    }
}
