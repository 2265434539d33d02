/*
 * Declares COM interop types for controlling a hosted web browser: the IWebBrowser2 interface,
 * plus small enums for command ids, command status, execution options and host-UI flags. A browser
 * COM object can be cast to IWebBrowser2 through its Guid, and calls then go through the members
 * declared here. The enums hold only the few values listed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using mshtml;

namespace Dalrotia.SystemSpeedup.UI.Views.Windows
{
	#region enums

	/// <summary>
	/// With no InterfaceType attribute, the runtime treats this ComImport interface as dual and
	/// binds calls by vtable slot in declaration order. Members must therefore not be reordered,
	/// inserted or removed. The DispId values serve late-bound IDispatch callers.
	/// </summary>
	[ComImport()]
	[TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FOleAutomation)]
	[Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E")]
	public interface IWebBrowser2
	{
		[DispId(100)]
		void GoBack();

		[DispId(101)]
		void GoForward();

		[DispId(102)]
		void GoHome();

		[DispId(103)]
		void GoSearch();

		/// <summary>
		/// The optional arguments are ref Object so they marshal as VARIANT pointers; only Url is a
		/// plain string.
		/// </summary>
		[DispId(104)]
		void Navigate([In] String Url, [In] ref Object flags, [In] ref Object targetFrameName, [In] ref Object postData, [In] ref Object headers);

		[DispId(-550)]
		void Refresh();

		[DispId(105)]
		void Refresh2([In] ref Object level);

		[DispId(106)]
		void Stop();

		[DispId(200)]
		Object Application
		{
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		[DispId(201)]
		Object Parent
		{
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		[DispId(202)]
		Object Container
		{
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		/// <summary>
		/// Comes back as an IDispatch pointer wrapped in an Object, and callers cast it to the
		/// interface they need.
		/// </summary>
		[DispId(203)]
		Object Document
		{
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		[DispId(204)]
		Boolean TopLevelContainer
		{
			get;
		}

		[DispId(205)]
		String Type
		{
			get;
		}

		[DispId(206)]
		Int32 Left
		{
			get;
			set;
		}

		[DispId(207)]
		Int32 Top
		{
			get;
			set;
		}

		[DispId(208)]
		Int32 Width
		{
			get;
			set;
		}

		[DispId(209)]
		Int32 Height
		{
			get;
			set;
		}

		[DispId(210)]
		String LocationName
		{
			get;
		}

		[DispId(211)]
		String LocationURL
		{
			get;
		}

		[DispId(212)]
		Boolean Busy
		{
			get;
		}

		[DispId(300)]
		void Quit();

		[DispId(301)]
		void ClientToWindow(out Int32 pcx, out Int32 pcy);

		[DispId(302)]
		void PutProperty([In] String property, [In] Object vtValue);

		[DispId(303)]
		Object GetProperty([In] String property);

		[DispId(0)]
		String Name
		{
			get;
		}

		[DispId(-515)]
		Int32 HWND
		{
			get;
		}

		[DispId(400)]
		String FullName
		{
			get;
		}

		[DispId(401)]
		String Path
		{
			get;
		}

		[DispId(402)]
		Boolean Visible
		{
			get;
			set;
		}

		[DispId(403)]
		Boolean StatusBar
		{
			get;
			set;
		}

		[DispId(404)]
		String StatusText
		{
			get;
			set;
		}

		[DispId(405)]
		Int32 ToolBar
		{
			get;
			set;
		}

		[DispId(406)]
		Boolean MenuBar
		{
			get;
			set;
		}

		[DispId(407)]
		Boolean FullScreen
		{
			get;
			set;
		}

		/// <summary>
		/// Unlike Navigate, the URL is also a ref Object here, so it is passed as a VARIANT too.
		/// </summary>
		[DispId(500)]
		void Navigate2([In] ref Object URL, [In] ref Object flags, [In] ref Object targetFrameName, [In] ref Object postData, [In] ref Object headers);

		/// <summary>
		/// The result is read as OLECMDF, whose only declared member is the SUPPORTED bit (1). Test
		/// it with a bitwise AND rather than equality, in case other bits are set.
		/// </summary>
		[DispId(501)]
		OLECMDF QueryStatusWB([In] OLECMDID cmdID);

		/// <summary>
		/// pvaIn goes by reference as a VARIANT. pvaOut is a raw IntPtr, so any output VARIANT
		/// buffer has to be allocated and read by the caller.
		/// </summary>
		[DispId(502)]
		void ExecWB([In] OLECMDID cmdID, [In] OLECMDEXECOPT cmdexecopt, ref Object pvaIn, IntPtr pvaOut);

		[DispId(503)]
		void ShowBrowserBar([In] ref Object pvaClsid, [In] ref Object pvarShow, [In] ref Object pvarSize);

		/// <summary>
		/// The state is typed with the Windows Forms WebBrowserReadyState enum.
		/// </summary>
		[DispId(-525)]
		WebBrowserReadyState ReadyState
		{
			get;
		}

		[DispId(550)]
		Boolean Offline
		{
			get;
			set;
		}

		[DispId(551)]
		Boolean Silent
		{
			get;
			set;
		}

		[DispId(552)]
		Boolean RegisterAsBrowser
		{
			get;
			set;
		}

		[DispId(553)]
		Boolean RegisterAsDropTarget
		{
			get;
			set;
		}

		[DispId(554)]
		Boolean TheaterMode
		{
			get;
			set;
		}

		[DispId(555)]
		Boolean AddressBar
		{
			get;
			set;
		}

		[DispId(556)]
		Boolean Resizable
		{
			get;
			set;
		}
	}


	/// <summary>
	/// Execution option passed to ExecWB; only one option is declared.
	/// </summary>
	public enum OLECMDEXECOPT
	{
		OLECMDEXECOPT_DONTPROMPTUSER
	}

	public enum OLECMDF
	{
		OLECMDF_SUPPORTED = 1
	}


	/// <summary>
	/// Command ids for QueryStatusWB and ExecWB; the explicit values 63 and 64 are what gets sent
	/// to the browser.
	/// </summary>
	public enum OLECMDID
	{
		OLECMDID_OPTICAL_ZOOM = 63,
		OLECMDID_OPTICAL_GETZOOMRANGE = 64
	}

	/// <summary>
	/// Each member is a distinct power of two, so values combine with |. No member uses 32768
	/// (2^15).
	/// </summary>
	[Flags]
	public enum HostUIFlags
	{
		DIALOG = 1,   // DOCHOSTUIFLAG_DIALOG
		DISABLE_HELP_MENU = 2,   // DOCHOSTUIFLAG_DISABLE_HELP_MENU
		NO3DBORDER = 4,   // DOCHOSTUIFLAG_NO3DBORDER
		SCROLL_NO = 8,   // DOCHOSTUIFLAG_SCROLL_NO
		DISABLE_SCRIPT_INACTIVE = 16,  // DOCHOSTUIFLAG_DISABLE_SCRIPT_INACTIVE
		OPENNEWWIN = 32,  // DOCHOSTUIFLAG_OPENNEWWIN
		DISABLE_OFFSCREEN = 64,  // DOCHOSTUIFLAG_DISABLE_OFFSCREEN
		FLAT_SCROLLBAR = 128,  // DOCHOSTUIFLAG_FLAT_SCROLLBAR
		DIV_BLOCKDEFAULT = 256,  // DOCHOSTUIFLAG_DIV_BLOCKDEFAULT
		ACTIVATE_CLIENTHIT_ONLY = 512,  // DOCHOSTUIFLAG_ACTIVATE_CLIENTHIT_ONLY
		OVERRIDEBEHAVIORFACTORY = 1024,  // DOCHOSTUIFLAG_OVERRIDEBEHAVIORFACTORY
		CODEPAGELINKEDFONTS = 2048,  // DOCHOSTUIFLAG_CODEPAGELINKEDFONTS
		URL_ENCODING_DISABLE_UTF8 = 4096,  // DOCHOSTUIFLAG_URL_ENCODING_DISABLE_UTF8
		URL_ENCODING_ENABLE_UTF8 = 8192,  // DOCHOSTUIFLAG_URL_ENCODING_ENABLE_UTF8
		ENABLE_FORMS_AUTOCOMPLETE = 16384,  // DOCHOSTUIFLAG_ENABLE_FORMS_AUTOCOMPLETE
		ENABLE_INPLACE_NAVIGATION = 65536,  // DOCHOSTUIFLAG_ENABLE_INPLACE_NAVIGATION
		IME_ENABLE_RECONVERSION = 131072,  // DOCHOSTUIFLAG_IME_ENABLE_RECONVERSION
		THEME = 262144,  // DOCHOSTUIFLAG_THEME
		NOTHEME = 524288,  // DOCHOSTUIFLAG_NOTHEME
		NOPICS = 1048576,  // DOCHOSTUIFLAG_NOPICS
		NO3DOUTERBORDER = 2097152,  // DOCHOSTUIFLAG_NO3DOUTERBORDER
		DISABLE_EDIT_NS_FIXUP = 4194304,  // DOCHOSTUIFLAG_DISABLE_EDIT_NS_FIXUP
		LOCAL_MACHINE_ACCESS_CHECK = 8388608,  // DOCHOSTUIFLAG_LOCAL_MACHINE_ACCESS_CHECK
		DISABLE_UNTRUSTEDPROTOCOL = 16777216,  // DOCHOSTUIFLAG_DISABLE_UNTRUSTEDPROTOCOL
		HOST_NAVIGATES = 33554432,  // DOCHOSTUIFLAG_HOST_NAVIGATES
		ENABLE_REDIRECT_NOTIFICATION = 67108864, // DOCHOSTUIFLAG_ENABLE_REDIRECT_NOTIFICATION
		USE_WINDOWLESS_SELECTCONTROL = 134217728, // DOCHOSTUIFLAG_USE_WINDOWLESS_SELECTCONTROL
		USE_WINDOWED_SELECTCONTROL = 268435456, // DOCHOSTUIFLAG_USE_WINDOWED_SELECTCONTROL
		ENABLE_ACTIVEX_INACTIVATE_MODE = 536870912, // DOCHOSTUIFLAG_ENABLE_ACTIVEX_INACTIVATE_MODE
		DPI_AWARE = 1073741824, // DOCHOSTUIFLAG_DPI_AWARE
	}

	#endregion

}
