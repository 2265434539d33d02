namespace Dalrotia.OE.WinCore.Interface
{
    public class AuthenticodeVerificationResult
    {
        public AuthenticodeVerificationResult(AuthenticodeError error)
        {
            Error = error;
        }

        /// <summary>
        /// Only Success, or its alias NoError, counts as success; every other value,
        /// CertificateError included, fails.
        /// </summary>
        public bool IsSuccessful => Error == AuthenticodeError.Success;

        public AuthenticodeError Error { get; set; }
        public uint TrustCheckResult { get; set; }
        public int LastWin32Error { get; set; }
    }

    public enum AuthenticodeError
    {
        Success,
        ErrorNotValidSignature,
        ErrorUnknownSignature,
        ErrorEmptySignature,
        ErrorNotTrustworthySignature,

        // Names the service host's verifier (061, Dalrotia.OE.CertificateTools) uses.
        NoError = Success,
        /// <summary>
        /// Each alias shares its target's value, so comparisons treat both names as one member.
        /// </summary>
        SignatureProblem = ErrorNotValidSignature,
        UnknownSignature = ErrorUnknownSignature,
        UntrustedSignature = ErrorNotTrustworthySignature,
        /// <summary>
        /// This follows UntrustedSignature (4), so it gets 5, unlike every other member.
        /// </summary>
        CertificateError
    }
}
