/*
 * Column identifiers for per-category cleaner totals: item counts and sizes, both overall and for
 * checked items.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public enum CleanerItemsCacheTableColumn
    {
        RuleCategory,
        RuleSubcategory,
        Checked,
        TotalItems,
        TotalSize,
        CheckedItems,
        CheckedSize,
        DefaultChecked,
        Warning,
        Backend
    }
}
