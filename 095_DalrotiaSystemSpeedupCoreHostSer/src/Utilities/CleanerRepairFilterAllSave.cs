/*
 * Narrows CleanerRepairFilterAll through its CustomWhereStatements hook by requiring SafeRule to
 * equal "1".
 */
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class CleanerRepairFilterAllSave : CleanerRepairFilterAll
    {
        protected override void CustomWhereStatements(DatabaseBackendExecuteResultItem where)
        {
            where.Add("SafeRule", "1");
        }
    }
}
