using System.Data.SQLite;

namespace Dalrotia.Optimizer.Infrastructure.Database.SQLite
{
    /// <summary>
    /// Helper method for SQLiteTransaction objects
    /// </summary>
    public static class SQLiteTransactionExtension
    {
        /// <summary>
        /// Wrapper for SQLiteTransaction.Commit() to make it race-condition safe.
        /// </summary>
        /// <param name="transaction">An active SQLiteTransaction</param>
        public static void CommitLocked(this SQLiteTransaction transaction)
        {
            try
            {
                // Locks on the transaction's connection, the same monitor the command helpers use.
                var lockWasTaken = false;
                var temp = transaction.Connection;
                try
                {
                    System.Threading.Monitor.Enter(temp, ref lockWasTaken);
                    // Any exception from Commit is passed on to the caller.
                    transaction.Commit();
                }
                finally
                {
                    if (lockWasTaken)
                    {
                        System.Threading.Monitor.Exit(temp);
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
