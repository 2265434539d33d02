/*
 * Holds the outcome of an Authenticode check: the error code, plus the raw trust-check value and
 * the last Win32 error, which are captured when signature validation fails.
 */
namespace Dalrotia.OE.SpeedupConnector.CertificateTools
{
    internal class AuthenticodeVerificationResult
    {
        public AuthenticodeVerificationResult(AuthenticodeError error)
        {
            Error = error;
        }
        public bool IsSuccessful { get { return Error == AuthenticodeError.Success; } }
        public AuthenticodeError Error { get; set; }
        public uint TrustCheckResult { get; set; }
        public int LastWin32Error { get; set; }
    }
}
