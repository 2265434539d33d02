/*
 * Turns a verification result into the exit code the bootstrapper reports: seven results each get
 * their own code, and every other value falls to ExitCode.Failure.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    static class ExitCodeMap
    {
        public static ExitCode For(VerificationResult verificationResult)
        {
            switch (verificationResult)
            {
                case VerificationResult.OsNotSupported:
                    return ExitCode.NotSupportedOs;
                case VerificationResult.AnotherSecurityAppInstalled:
                    return ExitCode.AnotherSecurityAppInstalled;
                case VerificationResult.UnsufficientDiskSpace:
                    return ExitCode.NotEnoughFreeSpace;
                case VerificationResult.CountryNotSupported:
                    return ExitCode.NotSupportedCountry;
                case VerificationResult.SecurityProtocolTlS12NotInstalled:
                    return ExitCode.SecurityProtocolNotInstalled;
                case VerificationResult.NoInternetConnection:
                    return ExitCode.NoInternetConnection;
                case VerificationResult.SignatureVerificationFailed:
                    return ExitCode.SignatureVerificationFailed;
                // This catches any value not named above, including numbers cast to
                // VerificationResult that match no member.
                default:
                    return ExitCode.Failure;
            }
        }
    }
}
