/*
 * Lists boot optimize result property names in declaration order, so ID is 0 and GroupTitle is 16.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
	public enum BootOptimizeResultProps
	{
		ID,
		Advice,
		Description,
		Flags,
		Location,
		Publisher,
		RegAttributes,
		RegItem,
		RegKey,
		RegPath,
		RegRoot,
		RegValue,
		Tag,
		Title,
		Type,
		GroupId,
		GroupTitle,
	}
}
