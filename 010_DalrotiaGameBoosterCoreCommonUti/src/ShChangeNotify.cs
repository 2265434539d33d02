/*
 * Wraps shell32's SHChangeNotify so callers can tell the Windows shell that files, folders, drives
 * or associations changed. The event IDs and flags mirror the Win32 SHCNE_ and SHCNF_ constants.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
	public static class ShChangeNotify
	{
		[Flags]
		public enum ChangeNotifyEventID
		{
			SHCNE_ALLEVENTS = 2147483647,
			SHCNE_ASSOCCHANGED = 134217728,
			SHCNE_ATTRIBUTES = 2048,
			SHCNE_CREATE = 2,
			SHCNE_DELETE = 4,
			SHCNE_DRIVEADD = 256,
			SHCNE_DRIVEADDGUI = 65536,
			SHCNE_DRIVEREMOVED = 128,
			SHCNE_EXTENDED_EVENT = 67108864,
			SHCNE_FREESPACE = 262144,
			SHCNE_MEDIAINSERTED = 32,
			SHCNE_MEDIAREMOVED = 64,
			SHCNE_MKDIR = 8,
			SHCNE_NETSHARE = 512,
			SHCNE_NETUNSHARE = 1024,
			SHCNE_RENAMEFOLDER = 131072,
			SHCNE_RENAMEITEM = 1,
			SHCNE_RMDIR = 16,
			SHCNE_SERVERDISCONNECT = 16384,
			SHCNE_UPDATEDIR = 4096,
			SHCNE_UPDATEIMAGE = 32768
		}

		[Flags]
		public enum ChangeNotifyFlags
		{
			/// <summary>
			/// The low values say how dwItem1 and dwItem2 are read (ID list, ANSI or wide path,
			/// printer, DWORD), and FLUSH or FLUSHNOWAIT is added with OR.
			/// </summary>
			SHCNF_DWORD = 3,
			SHCNF_IDLIST = 0,
			SHCNF_PATHA = 1,
			SHCNF_PATHW = 5,
			SHCNF_PRINTERA = 2,
			SHCNF_PRINTERW = 6,
			SHCNF_FLUSH = 4096,
			SHCNF_FLUSHNOWAIT = 8192
		}

		/// <summary>
		/// Pass IntPtr.Zero for items an event does not use, as with SHCNE_ASSOCCHANGED.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
		public static extern void SHChangeNotify(ChangeNotifyEventID wEventId, ChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);
	}
}
