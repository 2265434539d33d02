namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Interface for <see cref="Sha2Encryption"/>
    /// </summary>
    public interface ISha2Encryption
    {
        /// <summary>
        /// Checks if Sha2 is supported by the system or not
        /// </summary>
        /// <returns>If Sha2 is supported -> TRUE else -> FALSE</returns>
        bool IsSupported();
    }
}
