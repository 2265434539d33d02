/*
 * Data shared by all cleaner items: content kind, rule category and subcategory, an integer
 * checked flag, and a warning text.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ICleanerItem
    {
        CleanerItemContent Content { get; set; }
        string RuleCategory { get; set; }
        string RuleSubcategory { get; set; }
        int Checked { get; set; }
        string Warning { get; set; }
    }
}
