namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Sends events to platform.
    /// </summary>
    public interface IAppEventsSender
    {
        /// <summary>
        /// Sends the events with the default token.
        /// </summary>
        /// <param name="appEvents">events to send</param>
        void SendEvent(RemoteResources.AppEvents appEvents);

        /// <summary>
        /// Sends the events with the specified token.
        /// </summary>
        /// <param name="appEvents">events to send</param>
        /// <param name="token">token to use</param>
        void SendEvent(RemoteResources.AppEvents appEvents, string token);
    }
}
