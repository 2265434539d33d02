namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Connected is zero and so is the default value.
    /// </summary>
    public enum ConnectionState
    {
        Connected,
        Disconnected,
        Connecting,
        NotConnected = Disconnected,
        // Members the service host (061) uses that the enum lacked.
        ConnectedAutheticated = 3
    }
}
