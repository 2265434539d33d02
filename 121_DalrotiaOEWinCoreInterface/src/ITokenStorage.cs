namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// The token is stored encrypted. Callers pass and receive plain strings only, and LoadToken
    /// may return an empty value.
    /// </summary>
    public interface ITokenStorage
    {
        /// <summary>
        /// Encrypts and saves the token in Data.Dat
        /// </summary>
        /// <param name="tokenToSave">Tokent to be saved</param>
        void SaveToken(string tokenToSave);

        /// <summary>
        /// Decrypts and reads the saved token in Data.dat
        /// </summary>
        /// <returns>Previously saved token (dat will always be empty except after gateway</returns>
        string LoadToken();

        /// <summary>
        /// Resets the saved token
        /// </summary>
        void DeleteToken();
    }
}
