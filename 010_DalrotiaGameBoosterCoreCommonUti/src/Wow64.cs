/*
 * Imports the kernel32 switch for WOW64 file-system redirection on the current thread: disabling
 * it stores a token in ptr, and that same token is passed back to revert.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
	public static class Wow64
	{
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
	}
}
