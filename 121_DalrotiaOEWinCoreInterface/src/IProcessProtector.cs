namespace Dalrotia.OE.WinCore.Interface
{
    #region Uses

    #endregion

    /// <summary>
    /// Protection is counted. Example: Protect, Protect, Unprotect leaves the process protected,
    /// and a second Unprotect removes it. Keep the calls paired, for instance with try/finally.
    /// </summary>
    public interface IProcessProtector
    {
        /// <summary>
        /// Protects the current process from being shut down by remote applications.
        /// Only the OS can shut down the process using this method. This method can
        /// be called multiple times. The process is considered protected as long as 
        /// the protection by this method has been called at least the same times as 
        /// the unprotect method. However, the number of unprotect calls issued must 
        /// not exceed the number of protect calls, otherwise the process will remain 
        /// protected after the last call of the unprotect method.
        /// </summary>
        void ProtectCurrentProcess();

        /// <summary>
        /// Removes a protection from the current process that is shut down by remote
        /// applications. This only makes sense if the protection has been added by the
        /// same process. Removing a protection that was added by another process has no
        /// effect. This method can be called several times. For more information read
        /// the remarks of ProtectCurrentProcess() too. 
        /// </summary>
        void UnprotectCurrentProcess();
    }
}
