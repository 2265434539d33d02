/*
 * Selects scan result rows for one item content from its mapped table, ordered by Id ascending and
 * capped at limit, and adds their count and summed FileSize to the caller's totals. Subclasses add
 * conditions through CustomWhereStatements before the query runs.
 */
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization
{
    public class CleanerRepairFilterAll : CleanerRepairFilter, ICleanerRepairFilter
    {
        public CleanerRepairFilterAll(IUnityContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Adds nothing here, so this class selects every row, up to limit.
        /// </summary>
        protected virtual void CustomWhereStatements(DatabaseBackendExecuteResultItem where)
        {
        }

        public DatabaseBackendExecuteResults GetItems(CleanerItemContent itemContent, int limit, ref long files, ref long size)
        {
            var where = new DatabaseBackendExecuteResultItem();
            CustomWhereStatements(where);
            DatabaseBackendExecuteResults itemsToReturn = _databaseService.SelectRange(TableHelper.ScanResultsTable[itemContent], where, "Id", "Asc", limit);
            files += itemsToReturn.Count;
            size += itemsToReturn.Sum(item => GetFileSize(item));
            return itemsToReturn;
        }
    }
}
