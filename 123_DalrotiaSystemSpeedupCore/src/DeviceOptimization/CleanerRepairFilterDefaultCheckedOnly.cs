/*
 * Checked-only filter with the same four conditions as CleanerRepairFilterCheckedSaveOnly:
 * category, subcategory, UserChecked 1 and RuleChecked 1.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization
{
    public class CleanerRepairFilterDefaultCheckedOnly : CleanerRepairFilterCheckedOnly
    {
        public CleanerRepairFilterDefaultCheckedOnly(IUnityContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Replaces rather than extends the parent's conditions, so all four terms are written out
        /// here; the category walk and the limit come from the parent.
        /// </summary>
        protected override DatabaseBackendExecuteResultItem GetWhereStatement(DatabaseBackendExecuteResultItem category, DatabaseBackendExecuteResultItem subCategory)
        {
            var where = new DatabaseBackendExecuteResultItem();
            where.Add("RuleCategory", category["RuleCategory"]);
            where.Add("RuleSubcategory", subCategory["RuleSubcategory"]);
            where.Add("UserChecked", "1");
            where.Add("RuleChecked", "1");
            return where;
        }
    }
}
