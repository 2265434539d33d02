using System;
using System.Runtime.InteropServices;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
	/// <summary>
	/// Signature of the native <c>WinVerifyTrust</c> function.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate uint WinVerifyTrustDelegate(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);
}
