/*
 * Restricts the all-rows filter to rows whose RuleChecked column is 1; ordering, the limit and the
 * running totals come from the base class.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization
{
    public class CleanerRepairFilterAllDefault : CleanerRepairFilterAll
    {
        public CleanerRepairFilterAllDefault(IUnityContainer container)
            : base(container)
        {
        }

        protected override void CustomWhereStatements(DatabaseBackendExecuteResultItem where)
        {
            where.Add("RuleChecked", "1");
        }
    }
}
