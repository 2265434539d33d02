/*
 * Looks up a user's default browser, given either a WindowsIdentity or a SID, as an executable
 * path or as BrowserData.
 */
using System.Security.Principal;
using Dalrotia.Acp.Resources.ConnectServices;

namespace Dalrotia.OE.WinCore.Interface.Utility
{
    public interface IDefaultBrowserInfo
    {
        string GetExecutablePath(WindowsIdentity identity);
        string GetExecutablePath(string userSid);
        BrowserData GetBrowserData(string userSid);
    }
}
