using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Data.SQLite;

namespace Dalrotia.SystemSpeedup.Infrastructure.Database.SQLite
{
  public static class SQLiteCommandExtension
  {
    /// <summary>
    /// Sends the System.Data.SQLite.SQLiteCommand.CommandText to the System.Data.SQLite.SQLiteCommand.Connection 
    /// and builds a System.Data.SQLite.SQLiteDataReader, while making the execution atomic and thread-safe
    /// </summary>
    /// <param name="command">Specifies the database command to be used to read the results</param>
    public static SQLiteDataReader ExecuteReaderLocked(this SQLiteCommand command)
    {
      SQLiteDataReader reader;

      bool lockTaken = false;
      try
      {
        // The lock is held only while the reader is created; reading rows later happens outside
        // it.
        Monitor.Enter(command.Connection, ref lockTaken);

        reader = command.ExecuteReader();
      }
      finally
      {
        if (lockTaken)
        {
          Monitor.Exit(command.Connection);
        }
      }

      // The caller owns the reader and must dispose it; on failure the exception is passed up,
      // unlike the connection and transaction helpers.
      return reader;
    }

    /// <summary>
    ///  sends the System.Data.SQLite.SQLiteCommand.CommandText to the System.Data.SQLite.SQLiteCommand.Connection, 
    ///  while making the execution atomic and thread-safe
    /// </summary>
    /// <param name="command">Specifies the database command to be used to return the number of rows affected</param>
    public static int ExecuteNonQueryLocked(this SQLiteCommand command)
    {
      int rowsAffected;

      bool lockTaken = false;
      try
      {
        // Locking on the connection keeps this statement from overlapping other locked calls on
        // the same connection.
        Monitor.Enter(command.Connection, ref lockTaken);

        rowsAffected = command.ExecuteNonQuery();
      }
      finally
      {
        if (lockTaken)
        {
          Monitor.Exit(command.Connection);
        }
      }

      return rowsAffected;
    }
  }
}
