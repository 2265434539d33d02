using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Stores the manifest data
    /// </summary>
    public interface IManifestStorage
    {
        /// <summary>
        /// Loads the stored manifest data from memory
        /// </summary>
        /// <returns>The stored manifestdata.</returns>
        JsonObject LoadManifestData();

        /// <summary>
        /// Sets the given manifest data ot the local storage
        /// </summary>
        /// <param name="data">The data (in form of json string) to be stored.</param>
        /// <returns>True, if write was successful</returns>
        bool WriteManifestData(string data);
    }
}
