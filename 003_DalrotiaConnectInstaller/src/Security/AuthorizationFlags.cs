/*
 * Bit flags meant to be combined with |; Defaults is zero, meaning no flag is set.
 */
using System;

namespace Dalrotia.Connect.Installer.Security {
	[Flags]
	public enum AuthorizationFlags {
		Defaults = 0,
		InteractionAllowed = 1,
		ExtendRights = 2,
		PartialRights = 4,
		DestroyRights = 8,
		PreAuthorize = 16,
	}
}
