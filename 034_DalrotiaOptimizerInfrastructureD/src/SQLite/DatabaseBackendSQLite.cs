using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Infrastructure.Database.SQLite
{
    /// <summary>
    /// Class for database backend based on SQLite
    /// </summary>
    public class DatabaseBackendSQLite : IDatabaseBackend
    {
        #region Properties

        /// <summary>
        /// Count of reads and writes in progress, kept so Close can wait for them before shutting
        /// the connection.
        /// </summary>
        private int _activeQueries;

        /// <summary>
        /// SQLite connection
        /// </summary>
        public SQLiteConnection Connection;

        private string _dataBase = string.Empty;

        private SQLiteErrorCode _lastOpenError = SQLiteErrorCode.Ok;
        #endregion

        #region Helper methods

        /// <summary>
        /// Generate prepared command with parameters
        /// </summary>
        /// <param name="query">SQL select query</param>
        /// <param name="args">List of parameters</param>
        /// <returns>Return configured sqlite command</returns>
        private SQLiteCommand CreatePreparedCommand(string query, List<string> args)
        {
            var command = new SQLiteCommand(query, Connection);
            UpdatePreparedParameters(command, args);
            return command;
        }

        private void UpdatePreparedParameters(SQLiteCommand command, List<string> args)
        {
            // Clear and update query parameters
            if (args != null && args.Any())
            {
                // Clearing only when new args are given means a null or empty list leaves the
                // command's previous parameters in place.
                command.Parameters.Clear();
                for (var i = 0; i < args.Count; i++)
                {
                    command.Parameters.Add("@" + i, DbType.String).Value = args[i];
                }
            }
        }

        private string GetConnectionString()
        {
            // The journal mode is also set by ApplyPragmas after the connection opens.
            var connectionString = new SQLiteConnectionStringBuilder
            {
                DataSource = _dataBase,
                DateTimeFormat = SQLiteDateFormats.ISO8601,
                JournalMode = SQLiteJournalModeEnum.Wal,
                Pooling = true,
            }.ToString();
            return connectionString;
        }

        /// <summary>
        /// Set pragma for database connection to make it faster
        /// </summary>
        private void ApplyPragmas()
        {
            using (var command = new SQLiteCommand(Connection))
            {
                command.CommandText = "PRAGMA journal_mode=WAL";
                command.ExecuteNonQuery();
            }
        }
        #endregion

        /// <summary>
        /// Open connection to sqlite database
        /// </summary>
        private bool Connect()
        {
            // Open new connection to database
            if (Connection == null &&
                !string.IsNullOrWhiteSpace(_dataBase))
            {
                // Runs only when no connection exists and a path has been set; otherwise the
                // current connection is reused unchanged.
                var connectionString = GetConnectionString();
                Connection = new SQLiteConnection(connectionString);

                // Lock threads before opening connection
                var lockWasTaken = false;
                var temp = Connection;
                try
                {
                    // Locks on the new connection so no helper can use it while it is still
                    // opening.
                    Monitor.Enter(temp, ref lockWasTaken);

                    try
                    {
                        Connection.Open();
                        ApplyPragmas();
                    }
                    catch (SQLiteException ex)
                    {
                        // Clearing Connection makes the method return false; Open uses the stored
                        // error code to decide whether to rebuild the file.
                        Log.Error(LogModule.DatabaseService, string.Format("Can not open connection to db ({0})", ex.Message));
                        _lastOpenError = ex.ResultCode;
                        Connection = null;
                    }
                }
                finally
                {
                    if (lockWasTaken)
                    {
                        Monitor.Exit(temp);
                    }
                }
            }

            return Connection != null;
        }

        /// <summary>
        /// Open new connection to database.
        /// If database doesn't exists, sqlite will create it.
        /// </summary>
        /// <param name="dataBase">Path to database, should be valid file name</param>
        /// <returns>True if file successfully opened</returns>
        public bool Open(string dataBase)
        {
            // Already have valid connection
            if (Connection == null)
            {
                // Creates an empty file first so the first connection attempt has a file to open.
                if (!File.Exists(dataBase))
                {
                    SQLiteConnection.CreateFile(dataBase);
                }
                _dataBase = dataBase;

                _lastOpenError = SQLiteErrorCode.Ok;
                if (!Connect())
                {
                    if (_lastOpenError != SQLiteErrorCode.Corrupt && _lastOpenError != SQLiteErrorCode.NotADb)
                    {
                        return false;
                    }
                    Log.Error(LogModule.DatabaseService, "Could not open db connection, recreating db...");
                    // If opening fails because the file is damaged, deleting and recreating it
                    // discards all stored data.
                    File.Delete(dataBase);
                    SQLiteConnection.CreateFile(dataBase);
                    _dataBase = dataBase;
                    return Connect();
                }
                return true;
            }

            // Also returned when a connection is already open, so false does not always mean
            // failure.
            return false;
        }

        /// <summary>
        /// Select query execution
        /// </summary>
        /// <param name="query">SQL select query</param>
        /// <param name="args">List of parameters</param>
        /// <returns>Records from database, empty if records not found for query</returns>
        public DatabaseBackendExecuteResults ExecuteRead(string query, List<string> args)
        {
            if (Connect())
            {
                // Interlocked keeps concurrent callers from losing an update to the counter.
                Interlocked.Increment(ref _activeQueries);

                try
                {
                    using (var command = CreatePreparedCommand(query, args))
                    {
                        try
                        {
                            var results = new DatabaseBackendExecuteResults();

                            lock (Connection)
                            using (var reader = command.ExecuteReaderLocked())
                            {
                                // Check is exsists, return emtpy list if no results
                                if (reader != null)
                                {
                                    // Read all records
                                    var count = reader.FieldCount;
                                    if (count > 0)
                                    {
                                        while (reader.Read())
                                        {
                                            var item = new DatabaseBackendExecuteResultItem(count);
                                            for (var i = 0; i < count; i++)
                                            {
                                                // DateTime columns are read with GetString, so
                                                // values are kept as their stored text rather than
                                                // reformatted.
                                                if (reader.GetFieldType(i) == typeof(DateTime))
                                                {
                                                    item.Add(reader.GetName(i), reader.GetString(i));
                                                }
                                                else
                                                {
                                                    item.Add(reader.GetName(i), reader.GetValue(i).ToString());
                                                }
                                            }
                                            results.Add(item);
                                        }
                                    }
                                    // Every value is returned as a string keyed by column name; a
                                    // null database value becomes an empty string.
                                    reader.Close();
                                }
                            }

                            return results;
                        }
                        catch (Exception)
                        {
                            // An error occured, return empty list
                            return new DatabaseBackendExecuteResults();
                        }
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref _activeQueries);
                }
            }
            // Reached only when Connect fails, meaning no path has been set or the file could not
            // be opened.
            throw new InvalidOperationException("No connection to database opened");
        }

        /// <summary>
        /// Use this only for insert or updtae queries.
        /// For select queries try DatabaseExecuteRead method.
        /// </summary>
        /// <param name="query">SQL query, prepared</param>
        /// <param name="args">List of parameters</param>
        /// <returns>Value indicated rows affected</returns>
        public int Execute(string query, List<string> args)
        {
            if (Connect())
            {
                Interlocked.Increment(ref _activeQueries);
                try
                {
                    using (var command = CreatePreparedCommand(query, args))
                    {
                        try
                        {
                            // A failed statement returns -1, so it is not taken for a statement
                            // that changed no rows.
                            return command.ExecuteNonQueryLocked();
                        }
                        catch (Exception)
                        {
                            // An error occured, return -1
                            return -1;
                        }
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref _activeQueries);
                }
            }
            throw new InvalidOperationException("No connection to database opened");
        }

        /// <summary>
        /// Bulk Insert/Update queries with transaction
        /// </summary>
        /// <param name="query">INSERT OR UPDATE query with prepared parameters</param>
        /// <param name="args">List of parameters for prepared query</param>
        /// <returns>Rows affected</returns>
        public int ExecuteBulk(string query, List<List<string>> args)
        {
            if (Connect())
            {
                Interlocked.Increment(ref _activeQueries);
                try
                {
                    // Get insert command with query only
                    lock (Connection)
                    using (var command = CreatePreparedCommand(query, new List<string>()))
                    {
                        // Create iinsert transaction
                        using (var transaction = Connection.BeginTransactionLocked())
                        {
                            try
                            {
                                var result = 0;

                                // A null transaction means BEGIN failed, and the method then
                                // returns 0 without running any rows.
                                if (transaction != null)
                                {
                                    foreach (var parameters in args)
                                    {
                                        // Set current record valus
                                        try
                                        {
                                            // Each inner list must supply every parameter, because
                                            // an empty list leaves the previous row's values
                                            // bound.
                                            UpdatePreparedParameters(command, parameters);
                                            result += command.ExecuteNonQueryLocked();
                                        }
                                        catch (Exception)
                                        {
                                            // An error occured: the batch ends, the transaction is
                                            // disposed uncommitted (rolled back) and 0 is returned
                                            throw;
                                        }
                                    }
                                    // A failed commit throws and is caught below, so 0 is returned
                                    // when nothing was saved.
                                    transaction.CommitLocked();
                                }
                                // Return commited rows
                                return result;
                            }
                            catch (Exception)
                            {
                                // An error occured, return 0
                                return 0;
                            }
                        }
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref _activeQueries);
                }
            }
            throw new InvalidOperationException("No connection to database opened");
        }

        private void WaitForActiveQueriesFinished()
        {
            if (_activeQueries <= 0)
            {
                return;
            }

            // Waits at most 100 × 10 ms, about one second, then lets Close go ahead even if
            // queries are still running.
            const int maxCount = 100;
            var currentCount = 0;
            // Wait free threads
            while (_activeQueries > 0)
            {
                currentCount++;
                Thread.Sleep(10);
                if (currentCount >= maxCount)
                {
                    // Maximum in-queue free checks exceeded, exit
                    return;
                }
            }
        }

        /// <summary>
        /// Close database connection
        /// </summary>
        /// <returns>Flag indicating successful or not closing</returns>
        public bool Close()
        {
            // Close database connection
            if (Connection != null)
            {
                WaitForActiveQueriesFinished();

                var lockWasTaken = false;
                var temp = Connection;
                try
                {
                    Monitor.Enter(temp, ref lockWasTaken);
                    Connection.Close();
                }
                finally
                {
                    if (lockWasTaken)
                    {
                        Monitor.Exit(temp);
                    }
                }

                // Free resources
                Connection.Dispose();

                // Cleanup after closing
                Connection = null;
                // Resets the counter for the next connection, because queries that outlived the
                // wait would otherwise leave it above zero.
                _activeQueries = 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check is database connection is opened
        /// </summary>
        /// <returns></returns>
        public bool Opened()
        {
            return (Connection != null);
        }
    }
}
