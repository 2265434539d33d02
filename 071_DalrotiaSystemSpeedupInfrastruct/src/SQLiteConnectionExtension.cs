using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Data.SQLite;

namespace Dalrotia.SystemSpeedup.Infrastructure.Database.SQLite
{
  /// <summary>
  /// Every helper here locks on the connection object itself, so calls through these extensions on
  /// the same connection run one at a time.
  /// </summary>
  public static class SQLiteConnectionExtension
  {
    /// <summary>
    /// Begins a database transaction, while making the
    /// execution atomic and thread-safe
    /// </summary>
    /// <param name="connection">Specifies the database connection to be used to begin the transaction</param>
    [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
    public static SQLiteTransaction BeginTransactionLocked(this SQLiteConnection connection)
    {
      SQLiteTransaction transaction;

      try
      {
        bool lockTaken = false;
        try
        {
          Monitor.Enter(connection, ref lockTaken);

          transaction = connection.BeginTransaction();
        }
        finally
        {
          if (lockTaken)
          {
            Monitor.Exit(connection);
          }
        }
      }
      catch
      {
        // Any failure, including a connection that is not open, is turned into null; callers must
        // check for null instead of catching.
        transaction = null;
      }

      return transaction;
    }
  }
}
