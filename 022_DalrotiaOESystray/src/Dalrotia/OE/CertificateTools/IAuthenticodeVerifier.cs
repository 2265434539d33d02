namespace Dalrotia.OE.CertificateTools
{
    using System.Collections.Generic;

    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// Interface for verifying Signatures.
    /// </summary>
    internal interface IAuthenticodeVerifier
    {
        /// <summary>
        /// Verifies the signature.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>
        /// True if the file is signed correctly, otherwise false.
        /// </returns>
        bool VerifyDalrotiaSignature(string file);

        /// <summary>
        /// Verifies the signature.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="validPublicKeys">The valid public keys.</param>
        /// <returns>
        /// True if the file is signed correctly, otherwise false.
        /// </returns>
        bool VerifySignature(string file, IEnumerable<string> validPublicKeys);

        /// <summary>
        /// Gets the valid public keys.
        /// </summary>
        /// <returns>
        /// The valid public keys.
        /// </returns>
        IEnumerable<string> GetValidPublicKeys();
    }
}
