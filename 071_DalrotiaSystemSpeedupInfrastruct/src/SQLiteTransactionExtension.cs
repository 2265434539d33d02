using System.Threading;
using System.Data.SQLite;

namespace Dalrotia.SystemSpeedup.Infrastructure.Database.SQLite
{
  public static class SQLiteTransactionExtension
  {
    /// <summary>
    /// Commits the database transaction, while making the execution
    /// atomic and thread-safe
    /// </summary>
    /// <param name="transaction">Specifies the database transaction to be used to commit</param>
    public static void CommitLocked(this SQLiteTransaction transaction)
    {
      // Exceptions from the commit are passed on to the caller.
      try
      {
        bool lockTaken = false;
        SQLiteConnection connection = transaction.Connection;
        try
        {
          // The lock is taken on the connection, not the transaction, so the commit is serialised
          // with the commands on that connection.
          Monitor.Enter(connection, ref lockTaken);

          transaction.Commit();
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
        throw;
      }
    }
  }
}
