/*
 * Result codes of a signature check: Success is zero, and each failure cause has its own nonzero
 * value.
 */
namespace Dalrotia.OE.WinCore.CertificateTools
{
    /// <summary>
    /// Result codes of an authenticode verification
    /// </summary>
    internal enum AuthenticodeError
    {
        Success = 0,
        ErrorNotValidSignature = 1,
        ErrorUnknownSignature = 2,
        ErrorEmptySignature = 3,
        ErrorNotTrustworthySignature = 4,
        ErrorCannotReadExecutablePath = 5,
        ErrorCannotLoadWinTrust = 6
    }
}
