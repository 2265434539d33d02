using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Data.SQLite;

namespace Dalrotia.SystemSpeedup.Infrastructure.Database.SQLite
{
  public class DatabaseBackendSQLite: IDatabaseBackend
  {
    /// <summary>
    /// Null means closed; Connect, Close and Opened all rely on this field alone to tell the state.
    /// </summary>
    public SQLiteConnection Connection = null;


    private string _dataBase = string.Empty;
    /// <summary>
    /// Changed only through Interlocked in the execute methods, so Close can see whether any call
    /// is still running.
    /// </summary>
    private int _activeQueries = 0;


    /// <summary>
    /// Creates a prepared SQLite SELECT command
    /// </summary>
    /// <param name="query">Specifies repared query to be executed</param>
    /// <param name="args">Specifies the list of prepared statement parameters</param>
    /// <returns>SQLite command</returns>
    private SQLiteCommand CreatePreparedCommand(string query, List<string> args)
    {
      var command = new SQLiteCommand(query, this.Connection);

      UpdatePreparedParameters(command, args);

      return command;
    }

    /// <summary>
    /// Updates the prepared statement parameters
    /// </summary>
    /// <param name="command">Specifies the previously created SQLite command object</param>
    /// <param name="args">Specifies the list of prepared statement parameters</param>
    private void UpdatePreparedParameters(SQLiteCommand command, List<string> args)
    {
      // With null or empty args the existing parameters are kept, so in a bulk run an empty row
      // reuses the previous row's values.
      if ((args != null) && (args.Any()))
      {
        command.Parameters.Clear();

        for (int i = 0; i < args.Count; i++)
        {
          // Parameters are named by position: args[0] binds to @0 and args[1] to @1, so the query
          // must use @0, @1 and so on.
          command.Parameters.Add("@" + i, System.Data.DbType.String).Value = args[i];
        }
      }
    }

    /// <summary>
    /// Connects to the database, previously specified in the Open() method
    /// </summary>
    /// <returns>True if the connection is successfully established, otherwise False</returns>
    [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
    private bool Connect()
    {
      // This does nothing once a connection exists or before Open has set a file name, so it is
      // cheap to call before every query.
      if ((Connection == null) && (!string.IsNullOrWhiteSpace(_dataBase)))
      {
        // synchronous=1 is the NORMAL setting, which syncs to disk less often than FULL.
        Connection = new SQLiteConnection(@"Data Source=" + _dataBase + ";Version=3;" + @"synchronous = ""1"";");

        var connection = Connection;
        bool lockTaken = false;
        try
        {
          Monitor.Enter(connection, ref lockTaken);

          connection.Open();
        }
        catch
        {
          Connection = null;
          connection.Dispose();
          throw;
        }
        finally
        {
          if (lockTaken)
          {
            Monitor.Exit(connection);
          }
        }
      }

      return Connection != null;
    }

    /// <summary>
    /// Opens the specified database or create empty one. If the connection is already opened it fails
    /// </summary>
    /// <param name="dataBase">Specifies the filanem of the SQLite database</param>
    /// <returns>True if the connection is successfully established, otherwise False</returns>
    public bool Open(string dataBase)
    {
      if (Connection == null)
      {
        // A missing file is created empty first, so Open never fails just because the file is
        // absent.
        if (!File.Exists(dataBase))
        {
          SQLiteConnection.CreateFile(dataBase);
        }

        _dataBase = dataBase;

        return this.Connect();
      }
      else
      {
        // A second Open while connected is refused and keeps the current database.
        return false;
      }
    }

    /// <summary>
    /// Executes specified SQL query by using prepared statement
    /// </summary>
    /// <param name="query">Specifies repared query to be executed</param>
    /// <param name="args">Specifies the list of prepared statement parameters</param>
    /// <returns>Query execution results</returns>
    public DatabaseBackendExecuteResults ExecuteRead(string query, List<string> args)
    {
      // The connection is reopened lazily if it was closed, but only if Open was called earlier
      // and set the file name.
      if (this.Connect())
      {
        // The count goes up before any work, and the finally block always takes it down, so Close
        // refuses to run while this call is in progress.
        Interlocked.Increment(ref _activeQueries);
        try
        {
          using (var command = this.CreatePreparedCommand(query, args))
          {
            try
            {
              var results = new DatabaseBackendExecuteResults();

              using (var reader = command.ExecuteReaderLocked())
              {
                if (reader != null)
                {
                  int fieldCount = reader.FieldCount;
                  if (fieldCount > 0)
                  {
                    while (reader.Read())
                    {
                      var item = new DatabaseBackendExecuteResultItem();

                      for (int i = 0; i < fieldCount; i++)
                      {
                        // Date columns are read with GetString so the stored text is kept as it
                        // is, not reformatted by DateTime.ToString.
                        if (reader.GetFieldType(i) == typeof (System.DateTime))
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

                  reader.Close();
                }
              }

              return results;
            }
            catch (Exception ex)
            {
              // A failed query gives an empty result, so callers cannot tell an error from a query
              // that returned no rows.
              return new DatabaseBackendExecuteResults();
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
    /// Executes single run SQL statement(s),such as CREATE|DROP, TABLE and it can NOT be used for any INSERT|UPDATE|DELETE operations
    /// </summary>
    /// <param name="query">Specifies the SQL query, which should be executed in the database</param>
    /// <param name="args">Specifies the list of prepared statement parameters</param>
    /// <returns>Query execution results</returns>
    public int Execute(string query, List<string> args)
    {
      if (this.Connect())
      {
        Interlocked.Increment(ref _activeQueries);
        try
        {
          using (var command = this.CreatePreparedCommand(query, args))
          {
            try
            {
              return command.ExecuteNonQueryLocked();
            }
            catch(Exception ex)
            {
              // -1 is returned on error, so it is not taken for a statement that changes no rows.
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
    /// Executes bulk of INSERT|UPDATE|DELETE SQL statements 
    /// </summary>
    /// <param name="query">Specifies SQL query with prepared statements</param>
    /// <param name="args">Specifies list of prepared statement arguments</param>
    /// <returns>Principle that if return value is greater than zero it is considered as success and otherwise failure</returns>
    public int ExecuteBulk(string query, List<List<string>> args)
    {
      if (this.Connect())
      {
        Interlocked.Increment(ref _activeQueries);
        try
        {
          // The command is made once with no parameters and gets new parameters for each row, so
          // the statement is built only once for the whole batch.
          using (var command = this.CreatePreparedCommand(query, new List<string>()))
          {
            // All rows run in one transaction, so the batch is written in a single commit instead
            // of one commit per row.
            using (var transaction = Connection.BeginTransactionLocked())
            {
              try
              {
                int rowsAffected = 0;

                if (transaction != null)
                {
                  foreach (var arg in args)
                  {
                    // A failing row ends the batch: its error goes on to the catch below, so the
                    // transaction is disposed uncommitted (rolled back) and 0 is returned.
                    try
                    {
                      //update execute command parameters
                      this.UpdatePreparedParameters(command, arg);

                      //execute command
                      rowsAffected += command.ExecuteNonQueryLocked();
                    }
                    catch (Exception)
                    {
                      throw;
                    }
                  }

                  transaction.CommitLocked();
                }

                // A null transaction means nothing ran, and 0 is returned, which callers treat as
                // failure.
                return rowsAffected;
              }
              catch (Exception ex)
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

      throw new InvalidOperationException("No connection to database opened");
    }

    /// <summary>
    /// Closes previously opened connection to the database
    /// </summary>
    /// <returns>True if the connection is successfully closed, otherwise False</returns>
    public bool Close()
    {
      // This is refused while any query is active, and the caller has to try again later.
      if ((Connection != null) && (_activeQueries <= 0))
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(Connection, ref lockTaken);

          Connection.Close();
        }
        finally
        {
          if (lockTaken)
          {
            Monitor.Exit(Connection);
          }
        }

        // The connection is disposed outside the lock, after Close has already freed the file.
        Connection.Dispose();

        Connection = null;

        return true;
      }

      return false;
    }

    /// <summary>
    /// Checks if connection is opened
    /// </summary>
    /// <returns>True if connection is opened, otherwise False</returns>
    public bool Opened()
    {
      return this.Connection != null;
    }
  }
}
