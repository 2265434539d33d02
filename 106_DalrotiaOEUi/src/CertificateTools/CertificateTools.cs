// The error codes, interface, delegate and WinVerifyTrust call that this part's Authenticode
// verifier uses and the first commit lacks. wintrust.dll is a Windows host API: elsewhere the verifier finds no
// WinVerifyTrust and reports ErrorCannotLoadWinTrust, as its code says.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Dalrotia.OE.Ui.CertificateTools
{
    internal enum AuthenticodeError
    {
        Success,
        ErrorCannotReadExecutablePath,
        ErrorCannotLoadWinTrust,
        ErrorNotValidSignature,
        ErrorEmptySignature,
        ErrorUnknownSignature
    }

    internal interface IAuthenticodeVerifier
    {
        AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validCommonNames);

        AuthenticodeVerificationResult VerifySignature(Process process, IEnumerable<string> validCommonNames);
    }

    internal delegate uint WinVerifyTrustDelegate(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

    internal static class WinVerifyTrustNativeMethods
    {
        /// <summary>The call itself is WinCore's WinTrustFile (024), shared with the OE service host.</summary>
        public static uint WinVerifyTrust(string file, WinVerifyTrustDelegate winVerifyTrust, out int lastWin32Error, bool preventOnlineCheck)
        {
            return Dalrotia.OE.WinCore.CertificateTools.WinTrustFile.Verify(file, preventOnlineCheck, (h, a, d) => winVerifyTrust(h, a, d), out lastWin32Error);
        }
    }
}
