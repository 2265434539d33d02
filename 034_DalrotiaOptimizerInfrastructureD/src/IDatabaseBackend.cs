/*
 * Low-level contract for opening, querying and closing a database, with each query passed as text
 * plus string arguments.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Infrastructure.Database
{
    public interface IDatabaseBackend
    {
        bool Open(String dataBase);
        
        DatabaseBackendExecuteResults ExecuteRead(String query, List<string> args);
        int Execute(String query, List<string> args);
        int ExecuteBulk(String query, List<List<string>> args);

        bool Close();
        bool Opened();
    }
}
