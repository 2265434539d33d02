namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>
    /// Enumeration for shutdown modes
    /// </summary>
    public enum ShutdownMode
    {
        /// <summary>
        /// Shutdown
        /// </summary>
        Shutdown = 1,
        /// <summary>
        /// Restart
        /// </summary>
        Restart = 2
    }

    /// <summary>
    /// Shutdown helper class.
    /// </summary>
    public class SystemShutdown
    {
        /// <summary>
        /// Start shutdown in given mode.
        /// </summary>
        /// <param name="mode"><see cref="ShutdownMode"/></param>
        public static void Start(ShutdownMode mode)
        {
            string operation = "/r";
            if (mode == ShutdownMode.Shutdown)
            {
                operation = "/s";
            }
            // The delay of 0 starts the shutdown or restart at once; any value other than
            // Shutdown, including an undefined one, restarts.
            ProcessLauncher.Start("shutdown", operation + " /t 0");
        }
    }
}
