using System;
using System.Runtime.InteropServices;

namespace Dalrotia.OE.WinCore.CertificateTools
{
    /// <summary>
    /// Signature of the WinVerifyTrust function
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal delegate uint WinVerifyTrustDelegate(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);
}
