/*
 * Declares the contract for checking the Authenticode signature of a process or file against
 * accepted certificate common names, and the error codes a check can give back. Also declares a
 * stdcall delegate shaped like WinVerifyTrust, so that function can be called through a pointer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.GameBooster.Core.CommonUtils.FileAuthentication
{
	internal interface IAuthenticodeVerifier
	{
		AuthenticodeVerificationResult VerifySignature(Process process, IEnumerable<string> validCommonNames);

		AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validCommonNames);
	}
    internal enum AuthenticodeError
    {
	    /// <summary>
	    /// Success is 0, and the error members follow it as 1 through 6 in declared order.
	    /// </summary>
	    Success = 0,
	    ErrorNotValidSignature,
	    ErrorUnknownSignature,
	    ErrorEmptySignature,
	    ErrorNotTrustworthySignature,
	    ErrorCannotReadExecutablePath,
	    ErrorCannotLoadWinTrust
    }

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	internal delegate uint WinVerifyTrustDelegate(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);
}
