namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Interface for sharing authentication token between UI and Service
    /// </summary>
    public interface ITokenStorage
    {
        /// <summary>
        /// Saves the user token.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="tokenToSave">The token to save.</param>
        void SaveUserToken(string userId, string tokenToSave);

        /// <summary>
        /// Loads the saved user token.
        /// </summary>
        /// <param name="userId">The user id.</param>
        string LoadUserToken(string userId);

        /// <summary>
        /// Deletes the user token.
        /// </summary>
        /// <param name="userId">The user id.</param>
        void DeleteUserToken(string userId);

        /// <summary>
        /// Gets the first user id with a saved token.
        /// </summary>
        string GetFirstUserIdWithToken();
    }
}
