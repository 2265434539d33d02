namespace Dalrotia.Spotlight.Bootstrapper.Services.Installation
{
    /// <summary>
    /// Represents a user friendly reason for a failed install.
    /// </summary>
    public enum ErrorReason
    {
        Unknown = 0,
        NotSupportedOs = 1,
        /// <summary>
        /// Implicitly 2, and later members count up from it, so add new reasons only at the end.
        /// </summary>
        NotSupportedCountry,
        AnotherSecurityAppInstalled,
        NoInternetConnection,
        SignatureVerificationFailed,
    }
}
