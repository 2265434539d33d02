namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// The numeric values are kept explicit, so 0 and 1 stay stable wherever the status is stored
    /// or sent as an integer.
    /// </summary>
    public enum ServiceStatus
    {
        /// <summary>
        /// Not running.
        /// </summary>
        NotRunning = 0,
        
        /// <summary>
        /// Running
        /// </summary>
        Running = 1
    }
}
