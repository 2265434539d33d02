/*
 * Declares a minimal set of Shell32 COM interfaces for walking folders: Folder.Items returns a
 * FolderItems collection that foreach can enumerate, ParseName looks up a single FolderItem by
 * name, and FolderItem2 adds a Type string. Strings cross the boundary as BSTRs, and each member
 * is tied to a fixed dispatch id.
 */
using Shell32;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Shell32
{
	[ComImport, Guid("BBCBDE60-C3FF-11CE-8350-444553540000"), TypeIdentifier, DefaultMember("Title")]
	public interface Folder
	{
		[DispId(0x60020004)]
		[return: MarshalAs(UnmanagedType.Interface)]
		FolderItems Items();

		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(0x60020005)]
		FolderItem ParseName([In, MarshalAs(UnmanagedType.BStr)] string bName);
	}

	[Guid("FAC32C80-CBE4-11CE-8350-444553540000"), DefaultMember("Name"), ComImport, TypeIdentifier]
	public interface FolderItem
	{
		string Name { [return: MarshalAs(UnmanagedType.BStr)][DispId(0)] get; [param: In][param: MarshalAs(UnmanagedType.BStr)][DispId(0)] set; }
		[DispId(0x60020004)]
		string Path { [DispId(0x60020004)][return: MarshalAs(UnmanagedType.BStr)] get; }
		/// <summary>
		/// Typed as object and marshaled as IDispatch, so callers must cast the result themselves
		/// before using it.
		/// </summary>
		[DispId(0x60020006)]
		object GetFolder { [DispId(0x60020006)][return: MarshalAs(UnmanagedType.IDispatch)] get; }
		bool IsFolder { [DispId(0x60020008)] get; }
		int Size { [DispId(0x6002000D)] get; }
	}

	/// <summary>
	/// Redeclares Name, Path and IsFolder with new, keeping the dispatch ids FolderItem uses, and
	/// adds Type under its own id.
	/// </summary>
	[ComImport, TypeIdentifier, Guid("EDC817AA-92B8-11D1-B075-00C04FC33AA5"), DefaultMember("Name")]
	public interface FolderItem2 : FolderItem
	{
		[DispId(0)]
		new string Name { [return: MarshalAs(UnmanagedType.BStr)][DispId(0)] get; [param: In][param: MarshalAs(UnmanagedType.BStr)][DispId(0)] set; }

		[DispId(0x60020004)]
		new string Path { [DispId(0x60020004)][return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(0x60020008)]
		new bool IsFolder { [DispId(0x60020008)] get; }

		[DispId(0x6002000E)]
		string Type { [return: MarshalAs(UnmanagedType.BStr)][DispId(0x6002000E)] get; }
	}

	[ComImport, Guid("744129E0-CBE5-11CE-8350-444553540000"), TypeIdentifier]
	public interface FolderItems : IEnumerable
	{
		/// <summary>
		/// The custom marshaler wraps the COM IEnumVARIANT as a .NET IEnumerator; dispatch id -4 is
		/// DISPID_NEWENUM, the standard id for a collection's enumerator.
		/// </summary>
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[DispId(-4)]
		new IEnumerator GetEnumerator();
	}
}
