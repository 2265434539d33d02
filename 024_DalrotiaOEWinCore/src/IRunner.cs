namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Interface for something that could be started and stopped definitively.
    /// </summary>
    public interface IRunner
    {
        /// <summary>
        /// Getter property which returns true if the worker thread was already started.
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// Method to start thread.
        /// </summary>
        /// <returns>
        /// If process &amp; thread started successfully -> returns TRUE
        /// else -> returns FALSE
        /// </returns>
        bool Start();

        /// <summary>
        /// Method to deliberately stop the thread/HTTP client.
        /// </summary>
        /// <returns>
        /// If timeout not exceeded &amp; process stopped successfully -> returns TRUE
        /// else -> returns FALSE
        /// </returns>
        bool Stop();

        /// <summary>
        /// Method to restart the thread/HTTP client after stopping it first.
        /// </summary>
        void Restart();
    }
}
