namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    /// <summary>
    /// Both methods rewrite content in place through ref, and the bool tells whether the new
    /// content is valid.
    /// </summary>
    public interface IDefinitionFileLoaderBackend
    {
        /// <summary>
        /// Load definition file
        /// </summary>
        /// <param name="content">definition file content (binary)</param>
        /// <param name="filename">filename of the definition file</param>
        /// <param name="section">file section signature (name)</param>
        /// <returns></returns>
        bool Load(ref string content, string filename, string section);

        /// <summary>
        /// Expands a scanner/cleaner description and returns a XML string which can be deserialized as a TDAC session
        /// </summary>
        /// <param name="content">scanner/cleaner description</param>
        /// <param name="session">session type</param>
        /// <returns>a XML string which can be deserialized as a TDAC session</returns>
        bool Expand(ref string content, int session);
    }
}
