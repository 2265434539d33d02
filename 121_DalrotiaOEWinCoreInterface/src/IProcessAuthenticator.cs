namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Both checks return true only for a signed file. VerifyProcessByHandle expects the pid and
    /// the handle to refer to the same process.
    /// </summary>
    public interface IProcessAuthenticator
    {
        /// <summary>
        /// Verifies the process file corresponding to a specific pid's file signature
        /// Tests with WinTrust
        /// </summary>
        /// <returns><c>true</c> if the file is signed, <c>false</c> otherwise</returns>
        /// <param name="processId">Id of the process to verify</param>
        /// <param name="handle">Handle of the process to verify</param>
        bool VerifyProcessByHandle(int processId, System.IntPtr handle);

        /// <summary>
        /// Verifies the file signature for the specified filePath
        /// Tests with WinTrust and WMI queries
        /// </summary>
        /// <returns><c>true</c> if the file is signed, <c>false</c> otherwise</returns>
        /// <param name="filePath">File path to verify</param>
        bool VerifyFileSignature(string filePath);
    }
}
