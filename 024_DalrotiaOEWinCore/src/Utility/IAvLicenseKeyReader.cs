namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Reads the licence key file.
    /// </summary>
    public interface IAvLicenseKeyReader
    {
        /// <summary>
        /// Reads the required setup file and returns its base64 encoded license.
        /// </summary>
        /// <returns>
        /// The base64 encoded license, or empty string if not found.
        /// </returns>
        string GetBase64EncodedLicense();
    }
}
