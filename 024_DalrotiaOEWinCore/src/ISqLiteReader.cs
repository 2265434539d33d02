using System.Collections.Generic;
using System.Data.SQLite;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Interface for a SQlite Reader
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public interface ISqLiteReader
    {
        /// <summary>
        /// Opens a connection to the Database
        /// </summary>
        /// <param name="pathToDataBase">Path to the database</param>
        /// <returns>The opened connection</returns>
        SQLiteConnection OpenConnection(string pathToDataBase);

        /// <summary>
        /// Returns a string list from a command
        /// </summary>
        /// <param name="command">SQL command</param>
        /// <param name="ordinal">Index of the column to extract (Starting by 0)</param>
        /// <returns>List of values read by the command.</returns>
        List<string> GetValues(SQLiteCommand command, int ordinal = 0);

        /// <summary>
        /// Closes the given Connection
        /// </summary>
        /// <param name="connection">Connection to close</param>
        void CloseConnection(SQLiteConnection connection);
    }
}
