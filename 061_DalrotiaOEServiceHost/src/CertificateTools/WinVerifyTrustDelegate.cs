/*
 * Stdcall function-pointer signature matching WinVerifyTrust: a window handle, an action GUID
 * pointer and a trust data pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.OE.ServiceHost.CertificateTools
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate uint WinVerifyTrustDelegate(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);
}
