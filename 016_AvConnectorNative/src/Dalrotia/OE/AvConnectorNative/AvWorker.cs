/*
 * Tracks a GUI plugin instance pointer and reports the module as available while that pointer is
 * non-null. Disposal in either mode calls dj, and UnloadPlugin passes the instance to
 * GUIPLG_Unload and then clears it.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
namespace Dalrotia.OE.AvConnectorNative
{
	public partial class AvWorker : IDisposable
	{
		private unsafe _GUIPLG* guiPluginInstance;

		private int uninitCommand;

		private string pluginPath;

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsModuleAvailable()
		{
			int result;
			if ((nint)guiPluginInstance != 0)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return (byte)result != 0;
		}

		private unsafe void UnloadPlugin()
		{
			Module1.GUIPLG_Unload(guiPluginInstance);
			// Clearing the pointer makes IsModuleAvailable return false afterwards.
			guiPluginInstance = null;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				dj();
				return;
			}
			dj();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
