/*
 * Creates a new AuthenticodeVerifier, returned as an IAuthenticodeVerifier, on every call.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	internal static class AuthenticodeVerifierFactory
	{
		public static IAuthenticodeVerifier Create()
		{
			return new AuthenticodeVerifier();
		}
	}
}
