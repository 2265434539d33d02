namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Defines the Action type of rebrand open action
    /// </summary>
    public enum OpenActionType
    {
        Uri, // URI with protocol prefix might be either valid browser URI or an URI which wtsupm forwards to a browser
        Executable, // Full path of executable + optional arguments
        Embedded, // Action for embedded view (only single service)
        shellexecute // Path + arguments started through the shell (the tray's antivirus entries)
    }

    /// <summary>
    /// Values are explicit from Success = 0 to NoReturnCodeAction = 4. Reordering the members keeps
    /// these numbers, so they can be compared with numeric return codes.
    /// </summary>
    public enum ReturnCodeActionEnum
    {
        /// <summary>
        /// No reboot and no processes stopped.
        /// </summary>
        Success = 0,
        /// <summary>
        /// Reboot and no processes stopped.
        /// </summary>
        SuccessAndRestart = 1,
        /// <summary>
        /// Processes stopped and no reboot.
        /// </summary>
        RestartAndAutoContinue = 2,
        /// <summary>
        /// Processes stopped and no reboot.
        /// </summary>
        RestartAndRetry = 3,
        /// <summary>
        /// WTSPP will decide.
        /// </summary>
        NoReturnCodeAction = 4,
        None, PromptReboot, Reboot, RetryAfterReboot, RebootRetry, Retry, Ignore, Undefined,
    }
}
