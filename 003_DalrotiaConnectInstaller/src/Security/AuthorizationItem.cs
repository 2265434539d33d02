/*
 * Native-sized name, value length and value fields followed by an int of flags, laid out in
 * declaration order.
 */
using System;

namespace Dalrotia.Connect.Installer.Security {
	internal struct AuthorizationItem {
		public nint name;
		public nint valueLen;
		public nint value;
		public int flags;
	}
}
