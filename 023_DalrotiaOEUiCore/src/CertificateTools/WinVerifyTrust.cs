/*
 * Types a stdcall native function that takes a window handle and two pointers and returns an
 * unsigned code.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.OE.UiCore.CertificateTools
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate uint WinVerifyTrustDelegate(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);
}
