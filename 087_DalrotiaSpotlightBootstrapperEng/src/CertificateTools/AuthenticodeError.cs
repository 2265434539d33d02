namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
	/// <summary>
	/// Result codes of an Authenticode signature verification.
	/// </summary>
	internal enum AuthenticodeError
	{
		/// <summary>
		/// Zero means success; every nonzero value names one distinct reason the verification
		/// failed.
		/// </summary>
		Success = 0,
		ErrorNotValidSignature = 1,
		ErrorUnknownSignature = 2,
		ErrorEmptySignature = 3,
		ErrorNotTrustworthySignature = 4,
		ErrorCannotReadExecutablePath = 5,
		ErrorCannotLoadWinTrust = 6
	}
}
