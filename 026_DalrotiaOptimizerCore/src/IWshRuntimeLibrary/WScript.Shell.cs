/*
 * Declares the Windows Script Host shortcut interface, exposing only TargetPath as a BSTR string
 * bound to dispatch id 1005; TypeIdentifier with the Guid lets the runtime treat it as equivalent
 * to other declarations of that COM interface.
 */
using IWshRuntimeLibrary;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
	[DefaultMember("FullName"), ComImport, TypeIdentifier, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	public interface IWshShortcut
	{
		[DispId(1005)]
		string TargetPath { [return: MarshalAs(UnmanagedType.BStr)][DispId(1005)] get; [param: In][param: MarshalAs(UnmanagedType.BStr)][DispId(1005)] set; }
	}
}
