/*
 * Online and Ok are aliases of Connected, so all three compare equal.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public enum InternetConnectionStatus
    {
        Unknown,
        Disconnected,
        Connected,
        Online = Connected,
        Ok = Connected,
        /// <summary>
        /// Numbering resumes after Ok, which equals Connected at 2, so this member is 3 and
        /// SecureConnection is 4.
        /// </summary>
        DisconnectedFromInternet,
        SecureConnection
    }
}
