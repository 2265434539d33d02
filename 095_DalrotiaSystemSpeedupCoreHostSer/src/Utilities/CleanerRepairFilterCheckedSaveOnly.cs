/*
 * Limits checked-only results to rows with SafeRule equal to "1", added after the category,
 * subcategory and Checked conditions from the base class.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class CleanerRepairFilterCheckedSaveOnly : CleanerRepairFilterCheckedOnly
    {
        protected override DatabaseBackendExecuteResultItem GetWhereStatement(DatabaseBackendExecuteResultItem category, DatabaseBackendExecuteResultItem subCategory)
        {
            DatabaseBackendExecuteResultItem where = base.GetWhereStatement(category, subCategory);
            where.Add("SafeRule", "1");

            return where;
        }
    }
}
