/*
 * Table-level operations addressed by table name, where rows, WHERE conditions and column
 * definitions are passed as string-to-string dictionaries.
 */
using System.Collections.Generic;

namespace Dalrotia.GameBooster.Core.Host.Database
{
    public interface IDatabaseService
    {
        void Initialize(string dataBase);

        string DatabaseName();

        /// <summary>
        /// Reads come back as DatabaseBackendExecuteResults, while aggregates come back as long.
        /// </summary>
        bool Insert(string tableName, Dictionary<string, string> data);

        /// <summary>
        /// The Bulk variants take one dictionary per row or condition instead of a single
        /// dictionary.
        /// </summary>
        bool BulkInsert(string tableName, List<Dictionary<string, string>> data);

        DatabaseBackendExecuteResults Select(string tableName, Dictionary<string, string> where);

        long SelectSum(string tableName, string column, Dictionary<string, string> where);

        long SelectCount(string tableName, Dictionary<string, string> where);

        bool Create(string tableName, Dictionary<string, string> columns);

        bool Clear(string tableName);

        bool Delete(string tableName, Dictionary<string, string> where);

        bool BulkDelete(string tableName, List<Dictionary<string, string>> where);

        bool Update(string tableName, Dictionary<string, string> data, Dictionary<string, string> where);

        /// <summary>
        /// Both lists are given together, one for the new values and one for the matching
        /// conditions.
        /// </summary>
        bool BulkUpdate(string tableName, List<Dictionary<string, string>> data, List<Dictionary<string, string>> where);

        bool Exists(string tableName);

        bool Index(string tableName, string indexName, List<string> columns);

        bool Drop(string tableName);

        bool Alter(string tableName, Dictionary<string, string> columns);

        DatabaseBackendExecuteResults Pragma(string pragmaName);

        bool DropIndex(string indexName);

        bool Vacuum();

        void Dispose();
    }
}
