/*
 * Result codes for Authenticode checks: Success is 0, and six failure kinds are numbered 1 to 6.
 */
namespace Dalrotia.OE.ServiceHost.CertificateTools
{
    internal enum AuthenticodeError
    {
        Success = 0,
        ErrorNotValidSignature = 1,
        ErrorUnknownSignature = 2,
        ErrorEmptySignature = 3,
        ErrorNotTrustworthySignature = 4,
        ErrorCannotReadExecutablePath = 5,
        ErrorCannotLoadWinTrust = 6,
    }
}
