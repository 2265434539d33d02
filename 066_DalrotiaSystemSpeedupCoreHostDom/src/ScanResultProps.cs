/*
 * Lists ID, Attributes, RuleCategory and RuleSubcategory (0 to 3), which also lead the junk,
 * privacy and registry enums in the same order.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
	public enum ScanResultProps
	{
		ID,
		Attributes,
		RuleCategory,
		RuleSubcategory,
	}
}
