using System.Collections.Generic;
using System.Diagnostics;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
	/// <summary>
	/// Verifies Authenticode signatures.
	/// </summary>
	internal interface IAuthenticodeVerifier
	{
		/// <summary>
		/// Verifies the signature of the executable of the given process.
		/// </summary>
		/// <param name="process">The process whose executable is verified.</param>
		/// <param name="validCommonNames">The accepted signer common names.</param>
		/// <returns>The verification result.</returns>
		AuthenticodeVerificationResult VerifySignature(Process process, IEnumerable<string> validCommonNames);

		/// <summary>
		/// Verifies the signature of the given file.
		/// </summary>
		/// <param name="file">The file to verify.</param>
		/// <param name="validCommonNames">The accepted signer common names.</param>
		/// <returns>The verification result.</returns>
		AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validCommonNames);
	}
}
