/*
 * Common shape of every cleaner item: content kind, rule category and subcategory, a warning, and
 * a check state held as an int rather than a bool.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ICleanerItem
    {
        CleanerItemContent  Content { get; set; }
        string              RuleCategory { get; set; }
        string              RuleSubcategory { get; set; }
        int                 Checked { get; set; }
        string              Warning { get; set; }
    }
}
