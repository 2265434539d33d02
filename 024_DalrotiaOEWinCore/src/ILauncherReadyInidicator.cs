namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Indicates whether a process is ready
    /// </summary>
    public interface ILauncherReadyInidicator
    {
        /// <summary>
        /// Sets the process as launched
        /// </summary>
        void SetReady();

        /// <summary>
        /// Verifies if the process has called SetReady() previously
        /// </summary>
        bool IsReady();
    }
}
