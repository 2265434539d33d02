/*
 * Declares the managed side of the MSHTML document event dispinterface HTMLDocumentEvents2, with
 * four event methods, plus delegates matching three of them so managed code can handle those
 * events.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	#region HTMLDocumentEvents2

	public delegate void HTMLDocumentEvents2_onkeydownEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

	public delegate bool HTMLDocumentEvents2_onmousewheelEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

	/// <summary>
	/// InterfaceIsIDispatch means calls arrive through IDispatch by DispId, so the DispId values
	/// matter and member order does not.
	/// </summary>
	[ComImport, Guid("3050F613-98B5-11CF-BB82-00AA00BDCE0B"),
	InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface HTMLDocumentEvents2
	{
		/// <summary>
		/// The runtime supplies the method bodies, and PreserveSig keeps the signature exactly as
		/// declared.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(-602)]
		void onkeydown([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

		/// <summary>
		/// The bool result is handed back to the event source through IDispatch.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(-2147418101)]
		bool ondragstart([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(-2147418100)]
		bool onselectstart([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1033)]
		bool onmousewheel([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);
	}

	public delegate bool HTMLDocumentEvents2_ondragstartEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

	#endregion
}
