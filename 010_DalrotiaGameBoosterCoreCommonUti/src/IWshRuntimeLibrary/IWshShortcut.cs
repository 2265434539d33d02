using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary

{
	/// <summary>
	/// Embedded interop type: the Guid and member order must match the Windows Script Host
	/// IWshShortcut definition.
	/// </summary>
	[ComImport]
	// [TypeIdentifier] removed: an embedded-interop marker hides the type from the other parts that use it.
	[DefaultMember("FullName")]
	[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	public interface IWshShortcut
	{
		[DispId(0)]
		string FullName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(0)]
			get;
		}

		[DispId(1005)]
		string TargetPath
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[DispId(1005)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1005)]
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			set;
		}

		// From 014's copy (GamesViewModel reads it).
		[DispId(1007)]
		string WorkingDirectory { [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] [DispId(1007)] get; [MethodImpl(MethodImplOptions.InternalCall)][param: MarshalAs(UnmanagedType.BStr)][param: In] [DispId(1007)] set; }
	}
}
