namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Restart computer messages
    /// </summary>
    public static class RestartComputerMessages
    {
        /// <summary>
        /// Command string; senders and handlers must match it exactly.
        /// </summary>
        public const string ComputerRestartRequest = "SVC.RESTART_REQUEST";
    }
}
