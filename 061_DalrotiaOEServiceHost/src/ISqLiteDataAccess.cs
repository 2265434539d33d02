/*
 * Contract for running a SQLiteCommand against the database file at a given path.
 */
using System.Data.SQLite;

namespace Dalrotia.OE.ServiceHost
{
    public interface ISqLiteDataAccess
    {
        void Write(string databaseFilePath, SQLiteCommand command);
    }
}
