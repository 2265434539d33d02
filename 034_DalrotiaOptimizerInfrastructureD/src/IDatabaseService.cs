/*
 * Describes table-level database operations that take table names and column-to-value dictionaries
 * instead of SQL text. They return a bool, a count or sum, or rows as
 * DatabaseBackendExecuteResults.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Infrastructure.Database
{
    public interface IDatabaseService
    {
        void Initialize(string dataBase);
        string DatabaseName();

        bool Insert(string tableName, Dictionary<string, string> data);
        bool BulkInsert(string tableName, List<Dictionary<string, string>> data);

        DatabaseBackendExecuteResults Select(string tableName, Dictionary<string, string> where);


        /// <summary>
        /// Unlike the other selects, this takes query text directly together with its argument
        /// strings.
        /// </summary>
        DatabaseBackendExecuteResults CustomSelect(string query, List<string> args);

        /// <summary>
        /// Defaults to ordering by Id ascending, with limit and offset at -1. C# takes default
        /// values from the declared type at the call site, so callers through this interface get
        /// these defaults.
        /// </summary>
        DatabaseBackendExecuteResults SelectRange(string tableName, Dictionary<string, string> where, string orderBy = "Id", string orderSort = "Asc", int limit = -1, int offset = -1);

        DatabaseBackendExecuteResults SelectDistinct(string tableName, string column, Dictionary<string, string> where);

        long SelectSum(string tableName, string column, Dictionary<string, string> where);

        long SelectCount(string tableName, Dictionary<string, string> where);

        DatabaseBackendExecuteResults SelectInnerJoin(string tableName, string joinTableName, Dictionary<string, string> joinon, Dictionary<string, string> where);

        bool Create(string tableName, Dictionary<string, string> columns);

        bool Clear(string tableName);

        bool Delete(string tableName, Dictionary<string, string> where);

        bool BulkDelete(string tableName, List<Dictionary<string, string>> where);

        bool Update(string tableName, Dictionary<string, string> data, Dictionary<string, string> where);

        bool BulkUpdate(string tableName, List<Dictionary<string, string>> data, List<Dictionary<string, string>> where);

        bool Exists(string tableName);

        bool Index(string tableName, string indexName, List<string> columns);

        bool BulkUpdateInsert(string tableName, List<Dictionary<string, string>> data, List<Dictionary<string, string>> where);

        bool Drop(string tableName);

        bool Alter(string tableName, Dictionary<string, string> columns);

        DatabaseBackendExecuteResults Pragma(string pragmaName);

        bool DropIndex(string indexName);

        bool Vacuum();

        /// <summary>
        /// Also declared here, so callers holding only the interface can release the service.
        /// </summary>
        void Dispose();

        ScannerSubcategorySummary GetSubcategorySummary(string tableName, Dictionary<string, string> where);
    }
}
