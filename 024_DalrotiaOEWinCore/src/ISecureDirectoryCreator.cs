using System.IO;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Interface for a helper which creates secure directories.
    /// </summary>
    public interface ISecureDirectoryCreator
    {
        /// <summary>
        /// Creates a directory for the user
        /// </summary>
        /// <param name="userSid">The users sid</param>
        /// <param name="subPath">Sub path or empty if none</param>
        /// <returns>The directory or null if no creation was possible</returns>
        DirectoryInfo CreateForUser(string userSid, string subPath);
        /// <summary>
        /// Creates a directory for the machine
        /// </summary>
        /// <returns>The directory or null if no creation was possible</returns>
        DirectoryInfo Create();
    }
}
