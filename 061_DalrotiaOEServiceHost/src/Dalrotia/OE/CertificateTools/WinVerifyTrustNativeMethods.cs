// The WinVerifyTrust call both Authenticode verifiers of the service host make; the call itself is
// WinCore's WinTrustFile (024), shared with the OE Ui.
using System;
using System.Runtime.InteropServices;
using Dalrotia.OE.WinCore.CertificateTools;

namespace Dalrotia.OE.CertificateTools
{
    internal static class WinVerifyTrustNativeMethods
    {
        [DllImport("wintrust.dll", SetLastError = true)]
        private static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr actionId, IntPtr trustData);

        public static uint WinVerifyTrust(string file, ref int lastWin32Error)
        {
            return WinTrustFile.Verify(file, false, WinVerifyTrust, out lastWin32Error);
        }

        public static uint WinVerifyTrust(string file, Dalrotia.OE.ServiceHost.CertificateTools.WinVerifyTrustDelegate winVerifyTrust, out int lastWin32Error, bool preventOnlineCheck)
        {
            return WinTrustFile.Verify(file, preventOnlineCheck, (h, a, d) => winVerifyTrust(h, a, d), out lastWin32Error);
        }
    }
}
