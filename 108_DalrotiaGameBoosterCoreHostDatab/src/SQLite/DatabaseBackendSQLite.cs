using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Dalrotia.GameBooster.Core.Host.Database.SQLite
{
    /// <summary>
    /// Wraps one lazily opened SQLite connection. Every command, transaction step and close locks
    /// on the connection object, so callers on different threads are serialised per statement.
    /// </summary>
    public class DatabaseBackendSQLite : IDatabaseBackend
    {
        #region Member
        public System.Data.SQLite.SQLiteConnection Connection;
        /// <summary>
        /// Counts reads and writes in flight; Close refuses to dispose the connection while this is
        /// above zero.
        /// </summary>
        private int _activeQueries = 0;
        private string _dataBase = String.Empty;
        #endregion

        #region Constructor
        #endregion
        
        #region Methods
        #region Private
        /// <summary>
        /// Creates the prepared command.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="args">The arguments list.</param>
        /// <returns>Parameterize SQLiteCommand</returns>
        private System.Data.SQLite.SQLiteCommand CreatePreparedCommand(string query, List<string> args)
        {
            System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(query, Connection);
            UpdatePreparedParameters(command, args);
            return command;
        }

        /// <summary>
        /// Updates the prepared command by parameters.
        /// </summary>
        /// <param name="command">Command.</param>
        /// <param name="args">Arguments list.</param>
        private void UpdatePreparedParameters(System.Data.SQLite.SQLiteCommand command, List<string> args)
        {
            // A null or empty list leaves the previous parameters in place, so in ExecuteBulk an
            // empty row reuses the prior row's values.
            if (args != null && args.Any())
            {
                command.Parameters.Clear();

                for (int index = 0; index < args.Count; index++)
                {
                    // Placeholders are positional: the query must name them @0, @1, ... matching
                    // the list order, and every value is bound as a string.
                    command.Parameters.Add("@" + index, System.Data.DbType.String).Value = args[index];
                }
            }
        }

        /// <summary>
        /// Connect this instance.
        /// </summary>
        /// <returns>
        /// <c>true</c>, if connection is up or already existing, <c>false</c> otherwise.</returns>
        private bool Connect()
        {
            // Creates the connection only when none exists and a path was set by Open; otherwise
            // an existing connection is reported as up without checking its state.
            if (Connection == null &&
                !string.IsNullOrWhiteSpace(_dataBase))
            {
                // synchronous=1 is SQLite's NORMAL mode, which syncs less often than FULL.
                Connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + _dataBase + ";Version=3;" +
                                                                     "synchronous = \"1\";");
                lock (Connection)
                {
                    try
                    {
                        Connection.Open();
                    }
                    catch
                    {
                        // A connection that failed to open is dropped, so the next call tries again.
                        Connection.Dispose();
                        Connection = null;
                        throw;
                    }
                }
            }

            return Connection != null;
        }
        #endregion

        #region Public
        /// <summary>
        /// Open the specified dataBase.
        /// </summary>
        /// <param name="dataBase">Data base.</param>
        /// <returns>
        /// <c>true</c>, if connection is up or already existing, <c>false</c> otherwise.</returns>
        public bool Open(string dataBase)
        {
            // A second Open while connected returns false and keeps the first database; call Close
            // before switching files.
            if (Connection == null)
            {
                // A missing file is created empty, so Open never fails for a path that does not
                // yet exist.
                if (!File.Exists(dataBase))
                {
                    System.Data.SQLite.SQLiteConnection.CreateFile(dataBase);
                }

                _dataBase = dataBase;
                return Connect();
            }

            return false;
        }
        
        /// <summary>
        /// Execute the specified query and args.
        /// </summary>
        /// <param name="query">Query.</param>
        /// <param name="args">Arguments.</param>
        public DatabaseBackendExecuteResults ExecuteRead(string query, List<string> args)
        {
            if (Connect())
            {
                // Interlocked updates the counter in place, so no assignment is needed.
                Interlocked.Increment(ref _activeQueries);

                try
                {
                    using (System.Data.SQLite.SQLiteCommand command = CreatePreparedCommand(query, args))
                    {
                        try
                        {
                            DatabaseBackendExecuteResults results = new DatabaseBackendExecuteResults();

                            lock (Connection)
                            using (var reader = command.ExecuteReaderLocked())
                            {    
                                if (reader != null)
                                {
                                    int fieldCount = reader.FieldCount;

                                    if (fieldCount > 0)
                                    {
                                        while (reader.Read())
                                        {
                                            DatabaseBackendExecuteResultItem tmp = new DatabaseBackendExecuteResultItem();
                                            
                                            for (int index = 0; index < fieldCount; index++)
                                            {
                                                // Date columns are read through GetString so the
                                                // stored text is kept rather than formatted by the
                                                // current culture via DateTime.ToString.
                                                if (reader.GetFieldType(index) == typeof(DateTime))
                                                {
                                                    tmp.Add(reader.GetName(index), reader.IsDBNull(index) ? String.Empty : reader.GetString(index));
								                }
                                                else
                                                {
                                                    // Every value becomes a string; a NULL column yields
                                                    // an empty string, since DBNull.ToString returns
                                                    // one.
                                                    tmp.Add(reader.GetName(index), reader.GetValue(index).ToString());
								                }
                                            }
                                            
                                            results.Add(tmp);
                                        }
                                    }
                                    
                                    reader.Close();
                                }
                            }
                            
                            return results;
                        }
                        catch(Exception)
                        {
                            return new DatabaseBackendExecuteResults();
                        }
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref _activeQueries);
                }
            }

            // Reached only when no database path was ever opened.
            throw (new InvalidOperationException("No connection to database opened"));
        }

        /// <summary>
        /// Executes the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="args">The arguments.</param>
        public int Execute(string query, List<string> args)
        {
            if (Connect())
            {
                Interlocked.Increment(ref _activeQueries);

                try
                {
                    using (System.Data.SQLite.SQLiteCommand command = CreatePreparedCommand(query, args))
                    {
                        try
                        {
                            return command.ExecuteNonQueryLocked();
                        }
                        catch(Exception)
                        {
                            return -1;
                        }
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref _activeQueries);
                }
            }

            throw (new InvalidOperationException("No connection to database opened"));
        }
        
        /// <summary>
        /// Executes a bulk insert without backup and restore.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="args">The arguments.</param>
        public int ExecuteBulk(string query, List<List<string>> args)
        {
            if (Connect())
            {
                Interlocked.Increment(ref _activeQueries);

                try
                {
                    // The command is built with no parameters; each row's values are bound just
                    // before it runs.
                    lock (Connection)
                    using (System.Data.SQLite.SQLiteCommand command = CreatePreparedCommand(query, new List<string>()))
                    {
                        using (System.Data.SQLite.SQLiteTransaction stl = Connection.BeginTransactionLocked())
                        {
                            try
                            {
                                int affectedRows = 0;

                                // If the transaction could not be started (null), nothing runs and
                                // 0 is returned.
                                if (stl != null)
                                {
                                    foreach (List<string> currArguments in args)
                                    {
                                        // A failing row ends the batch: its error goes on to the
                                        // catch below, so the transaction is disposed uncommitted
                                        // (rolled back) and 0 is returned.
                                        try
                                        {
                                            UpdatePreparedParameters(command, currArguments);
                                            affectedRows += command.ExecuteNonQueryLocked();
                                        }
                                        catch(Exception)
                                        {
                                            throw;
                                        }
                                    }

                                    // A failed commit throws and is caught below, so 0 is
                                    // returned when nothing was persisted.
                                    stl.CommitLocked();
                                }

                                return affectedRows;

                            }
                            catch(Exception)
                            {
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

            throw (new InvalidOperationException("No connection to database opened"));
        }
        
        /// <summary>
        /// Close this instance.
        /// </summary>
        /// <returns>Closes the database connection.</returns>
        public bool Close()
        {
            // Returns false while queries are active; the caller has to retry later.
            if (Connection != null && _activeQueries <= 0)
            {
                lock (Connection)
                {
                    Connection.Close();
                }

                // Dispose and reset run outside the lock, so another thread could still hold a
                // reference to the disposed connection.
                Connection.Dispose();
                Connection = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opened this instance.
        /// </summary>
        /// <returns>Determines if the a database connection is opened.</returns>
        public bool Opened()
        {
            return Connection != null;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Provides extensions and helper methods to the SQLite-Command class
    /// </summary>
    public static class SQLiteCommandExtension
    {
        /// <summary>
        /// Execute thread safe.
        /// </summary>
        /// <returns>DataReader</returns>
        public static System.Data.SQLite.SQLiteDataReader ExecuteReaderLocked(this System.Data.SQLite.SQLiteCommand command)
        {
            // The lock covers only starting the reader; rows are read afterwards without it.
            lock (command.Connection)
            {
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Execute thread safe.
        /// </summary>
        /// <returns>Affected rows.</returns>
        public static int ExecuteNonQueryLocked(this System.Data.SQLite.SQLiteCommand command)
        {
            lock (command.Connection)
            {
                return command.ExecuteNonQuery();
            }
        }
    }
    
    /// <summary>
    /// Provides extensions and helper methods to the SQLite-Connection class
    /// </summary>
    public static class SQLiteConnectionExtension
    {
        /// <summary>
        /// Begin a transaction thread safe.
        /// </summary>
        /// <returns>Transaction or null.</returns>
        public static System.Data.SQLite.SQLiteTransaction BeginTransactionLocked(this System.Data.SQLite.SQLiteConnection connection)
        {
            try
            {
                // Locks the connection object itself, the same monitor used for commands, so no
                // statement interleaves with BEGIN.
                lock (connection)
                {
                    return connection.BeginTransaction();
                }
            }
            catch
            {
                // Any failure, for example a transaction that is already open, returns null
                // instead of throwing.
                return null;
            }
        }
    }
    
    /// <summary>
    /// Provides extensions and helper methods to the SQLite-Transaction class
    /// </summary>
    public static class SQLiteTransactionExtension
    {
        /// <summary>
        /// Commit the transaction thread safe
        /// </summary>
        public static void CommitLocked(this System.Data.SQLite.SQLiteTransaction transaction)
        {
            try
            {
                // Errors on commit are passed on to the caller.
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
}
