namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    /// <summary>
    /// Handles files in the legacy encrypted format: decrypt to a new file, or read the stored hint
    /// without the password.
    /// </summary>
    public interface ILegacyFileEncrypterBackend
    {
        /// <summary>
        /// Decrypts the specified input file.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="outputFile">The output file.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        bool Decrypt(string inputFile, string outputFile, string password);

        /// <summary>
        /// Gives a hint (password, question) from an encrypted file.
        /// </summary>
        /// <param name="inputFile">The input file.</param>
        /// <param name="hint">The hint (out value)</param>
        /// <returns></returns>
        bool Hint(string inputFile, out string hint);
    }
}
