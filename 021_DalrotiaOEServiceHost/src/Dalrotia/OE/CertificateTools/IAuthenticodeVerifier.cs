/*
 * Verifies a file's Authenticode signature, either with the file path alone or against a given set
 * of accepted public keys.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.CertificateTools
{
	internal interface IAuthenticodeVerifier
	{
		bool VerifyDalrotiaSignature(string file);
		bool VerifySignature(string file, IEnumerable<string> validPublicKeys);
		IEnumerable<string> GetValidPublicKeys();
	}
}
