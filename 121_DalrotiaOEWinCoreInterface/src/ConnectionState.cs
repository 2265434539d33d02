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
        NotConnected = Disconnected
    }
}
