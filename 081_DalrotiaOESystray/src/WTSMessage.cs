/*
 * Session-change codes as delivered in the wParam of WM_WTSSESSION_CHANGE; WindowsSessionMonitor
 * casts that value straight into this enum.
 */
namespace Dalrotia.OE.Systray
{
    public enum WTSMessage
    {
        WTS_CONSOLE_CONNECT = 0x1,
        WTS_CONSOLE_DISCONNECT = 0x2,
        WTS_REMOTE_CONNECT = 0x3,
        WTS_REMOTE_DISCONNECT = 0x4,
        WTS_SESSION_LOGON = 0x5,
        WTS_SESSION_LOGOFF = 0x6,
        WTS_SESSION_LOCK = 0x7,
        WTS_SESSION_UNLOCK = 0x8,
        WTS_SESSION_REMOTE_CONTROL = 0x9
    }
}
