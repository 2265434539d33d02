/*
 * Lists registry scan result property names, from ID (0) to Value (9).
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
	public enum RegistryScanResultProps
	{
		ID,
		Attributes,
		RuleCategory,
		RuleSubcategory,
		Item,
		Key,
		Path,
		Reason,
		Root,
		Value,
	}
}
