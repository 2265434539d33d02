/*
 * Lists privacy scan result property names, such as Filename, Key and Database, from ID (0) to
 * Query (19).
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
	public enum PrivacyScanResultProps
	{
		ID,
		Attributes,
		RuleCategory,
		RuleSubcategory,
		Content,
		Flags,
		Value,
		Filename,
		FileSize,
		AccessedTime,
		CreatedTime,
		ModifiedTime,
		Key,
		Path,
		Reason,
		Root,
		Item,
		Database,
		Format,
		Query,
	}
}
