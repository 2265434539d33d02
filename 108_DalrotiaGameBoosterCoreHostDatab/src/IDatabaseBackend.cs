/*
 * Raw connection contract: open a database file, run read, write and batched queries with string
 * argument lists, then close.
 */
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    public interface IDatabaseBackend
    {
        bool Open(string dataBase);

        DatabaseBackendExecuteResults ExecuteRead(string query, List<string> args);

        int Execute(string query, List<string> args);

        /// <summary>
        /// Each inner list holds the arguments for one run of the same query.
        /// </summary>
        int ExecuteBulk(string query, List<List<string>> args);

        bool Close();

        bool Opened();
    }
}
