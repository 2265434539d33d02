namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Provides access to shell associations.
    /// </summary>
    public interface IShellAssociationHandler
    {
        /// <summary>
        /// Get shell open command for file based on html extension.
        /// </summary>
        /// <returns>the command</returns>
        string GetShellHttpOpenCommandForCurrentUser();

        /// <summary>
        /// Get shell open command for file based on html extension for the user with the userSid.
        /// This will throw an argument exception when there is no user with that sid currently logged in.
        /// </summary>
        /// <returns>the command</returns>
        string GetShellHttpOpenCommand(string userSid);

        /// <summary>
        /// Get shell open command for file based on its extension
        /// </summary>
        /// <param name="extension">file extension</param>
        /// <returns>the command</returns>
        string GetShellOpenCommandForCurrentUser(string extension);

        /// <summary>
        /// Get shell open command for file based on its extension and the user sid
        /// </summary>
        /// <param name="extension">file extension</param>
        /// <param name="userSid">The sid</param>
        /// <returns>the command</returns>
        string GetShellOpenCommand(string extension, string userSid);
    }
}
