namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    /// <summary>
    /// Each call returns an int status rather than a bool.
    /// </summary>
    public interface IMixpanelBackend
    {
        /// <summary>
        /// Flushes the events.
        /// </summary>
        /// <returns></returns>
        int FlushEvents();

        /// <summary>
        /// Creates the new event.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="properties">The properties.</param>
        /// <returns></returns>
        int NewEvent(string name, string properties);

        /// <summary>
        /// Heartbeats this instance.
        /// </summary>
        /// <returns></returns>
        int Heartbeat();
    }
}
