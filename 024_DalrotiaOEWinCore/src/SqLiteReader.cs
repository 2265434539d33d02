namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data.SQLite;
    using System.IO;

    /// <summary>
    /// Service to open sqlite connection, issue queries and close connection.
    /// </summary>
    [Export(typeof(ISqLiteReader))]
    public class SqLiteReader : ISqLiteReader
    {
        /// <summary>
        /// Opens a connection to a SQLite database file.
        /// 
        /// Internally Open() is just a call to ordinary Open() and the database is set 
        /// to ReadOnly mode. 
        /// 
        /// Throws FileNotFoundException if database file is not present.
        /// 
        /// Throws SQLiteException if connection could not be established. 
        /// </summary>
        /// <param name="pathToDataBase">Path to SQLite database (e.g does not end with /, a String. "C:/temp/myDB.db". </param>
        /// <exception cref="FileNotFoundException">thrown if file was not found. </exception>
        /// <exception cref="SQLiteException">thrown if connection could not be openedor an sql error exists. </exception>
        public SQLiteConnection OpenConnection(string pathToDataBase)
        {
            // The existence check comes first so a missing path fails with FileNotFoundException;
            // SQLite would otherwise create an empty database file at that path.
            if (!File.Exists(pathToDataBase))
            {
                throw new FileNotFoundException("could not open connection to databasefile.", pathToDataBase);
            }

            // Read Only=True keeps every caller from writing to the database. The path is
            // concatenated as is, so a semicolon in it would change the connection string.
            SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathToDataBase + ";Version=3;Read Only=True;");
            // The caller owns the opened connection and must release it through CloseConnection.
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Execute first parameter sql query and return value of first column.
        /// 
        /// It is mandatory to call OpenConnection prior to this method.
        /// 
        /// This methods throws SqLiteException if command could not be executed. 
        /// 
        /// 
        /// Execute SQL statement against Database.
        /// Return data, for example the result of a select query
        /// 
        /// 
        /// </summary>
        /// <param name="command">SQLiteCommand, e.g. "select * from * where x=a" </param>
        /// <param name="ordinal"> e.g. 3
        /// A 0 based index for the column in the query result.
        /// Column denotes the column names </param>
        /// <exception cref="SQLiteException">in case of database problems. </exception>
        public List<string> GetValues(SQLiteCommand command, int ordinal = 0)
        {
            // The command must already be bound to an open connection. Disposing the reader
            // releases the statement even if GetString throws partway through.
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                List<string> result = new List<string>();
                // An empty result set returns an empty list, never null.
                while (reader.Read())
                {
                    // GetString throws if the column holds NULL or a non-text value, or if ordinal
                    // is out of range, so the whole call fails rather than skipping that row.
                    result.Add(reader.GetString(ordinal));
                }

                return result;
            }
        }

        /// <summary>
        /// Closes an open connection to the SQLite Database.
        /// 
        /// Throws SQLiteException in case of problems. 
        /// </summary>
        /// <param name="connection">the connection to close. </param>
        /// <exception cref="SQLiteException">in case of database problems. </exception>
        public void CloseConnection(SQLiteConnection connection)
        {
            // Calling Close on a connection that is already closed is harmless, but a null
            // connection throws NullReferenceException.
            connection.Close();
        }
    }
}
