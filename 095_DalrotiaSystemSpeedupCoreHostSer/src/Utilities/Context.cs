/*
 * Runs a caller's action under one process-wide static lock, serializing work around the shared
 * Value pointer.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
	internal class Context
	{
		protected static object _accessLock = "";
		public static IntPtr Value = IntPtr.Zero;

		public static void Lock(Action task)
		{
			lock (_accessLock)
			{
				var _ = Value;
				task();
			}
		}
	}
}
