/*
 * Lists junk scan result property names, from ID (0) to Flags (9).
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
	public enum JunkScanResultProps
	{
		ID,
		Attributes,
		RuleCategory,
		RuleSubcategory,
		Filename,
		FileSize,
		AccessedTime,
		CreatedTime,
		ModifiedTime,
		Flags,
	}
}
