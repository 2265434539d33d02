/*
 * Holds a native library handle, reports whether one is loaded, and frees it on dispose, with both
 * dispose modes going through ReleaseLibrary.
 */
using Dalrotia.OE.NativeCore;
using System;
using System.Runtime.ExceptionServices;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
public partial class CcPlugin : IDisposable
{
	private unsafe char* pInitResult;

	private unsafe HINSTANCE__* hInstance;

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool IsAvailable()
	{
		int result;
		if ((nint)hInstance != 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (byte)result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public static bool CheckFileSignature(string path)
	{
		if (SignUtil.IsFileNotModifiedDalrotiaFile(typeof(CcPlugin).Assembly.Location))
		{
			return SignUtil.IsFileNotModifiedDalrotiaFile(path);
		}
		return true;
	}

	/// <summary>
	/// When a command entry point is set, command 3 must succeed first. If it fails, the handle is
	/// kept and not freed, so IsAvailable stays true.
	/// </summary>
	private unsafe void ReleaseLibrary()
	{
		string result = null;
		if (hInstance != null && (pExecCommand == null || ExecuteCommand(3u, string.Empty, ref result)))
		{
			Module1.FreeLibrary(hInstance);
			hInstance = null;
		}
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			ReleaseLibrary();
			return;
		}
		ReleaseLibrary();
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
