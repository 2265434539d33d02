/*
 * Narrows CleanerRepairFilterAll through its CustomWhereStatements hook by requiring RuleChecked
 * to equal "1".
 */
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class CleanerRepairFilterAllDefault : CleanerRepairFilterAll
    {
        protected override void CustomWhereStatements(DatabaseBackendExecuteResultItem where)
        {
            where.Add("RuleChecked", "1");
        }
    }
}
