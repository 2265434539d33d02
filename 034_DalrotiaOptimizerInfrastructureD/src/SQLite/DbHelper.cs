using System.Data.SQLite;

namespace Dalrotia.Optimizer.Infrastructure.Database.SQLite
{
    /// <summary>
    /// Helper method for SQLiteCommand objects
    /// </summary>
    public static class SQLiteCommandExtension
    {
        /// <summary>
        /// Wrapper for SQLiteCommand.ExecuteReader() to make it race-condition safe.
        /// </summary>
        /// <param name="command">An active SQLiteCommand</param>
        /// <returns>SQLiteDataReader</returns>
        public static SQLiteDataReader ExecuteReaderLocked(this SQLiteCommand command)
        {
            // The connection object itself is the lock, so every locked helper in this file and in
            // the transaction helper serialises on the same monitor per connection.
            var lockWasTaken = false;
            var temp = command.Connection;
            SQLiteDataReader returnValue;
            try
            {
                // The ref overload sets lockWasTaken only once the monitor is held, so the finally
                // block releases only a lock this call owns.
                System.Threading.Monitor.Enter(temp, ref lockWasTaken);
                // Only the call that creates the reader is serialised; reading rows afterwards
                // happens outside the lock.
                returnValue = command.ExecuteReader();
            }
            finally
            {
                if (lockWasTaken)
                {
                    System.Threading.Monitor.Exit(temp);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Wrapper for SQLiteCommand.ExecuteNonQuery() to make it race-condition safe.
        /// </summary>
        /// <param name="command">An active SQLiteCommand</param>
        /// <returns>Number of rows affected</returns>
        public static int ExecuteNonQueryLocked(this SQLiteCommand command)
        {
            // Same locking pattern as ExecuteReaderLocked, locking on the command's connection.
            var lockWasTaken = false;
            var temp = command.Connection;
            int returnValue;
            try
            {
                System.Threading.Monitor.Enter(temp, ref lockWasTaken);
                // An exception here still reaches the caller once the lock is released; nothing is
                // caught in this helper.
                returnValue = command.ExecuteNonQuery();
            }
            finally
            {
                if (lockWasTaken)
                {
                    System.Threading.Monitor.Exit(temp);
                }
            }
            return returnValue;
        }
    }

    /// <summary>
    /// Helper method for SQLiteConnection objects
    /// </summary>
    public static class SQLiteConnectionExtension
    {
        /// <summary>
        /// Wrapper for SQLiteConnection.BeginTransaction() to make it race-condition safe.
        /// </summary>
        /// <param name="connection">An active SQLiteConnection</param>
        /// <returns>SQLiteTransaction</returns>
        public static SQLiteTransaction BeginTransactionLocked(this SQLiteConnection connection)
        {
            SQLiteTransaction returnValue;
            var temp = connection;
            try
            {
                // The outer try turns any failure, including one from BeginTransaction, into a
                // null return, so callers must check for null.
                var lockWasTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(temp, ref lockWasTaken);
                    returnValue = connection.BeginTransaction();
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
                // Returning null lets the caller skip the batch without handling an exception.
                returnValue = null;
            }
            return returnValue;
        }
    }
}
