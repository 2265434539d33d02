/*
 * Declares lookup of a user's default browser by SID, giving its executable path or its
 * BrowserData.
 */
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Utility
{
	public interface IDefaultBrowserInfo
	{
        string GetExecutablePath(string userSid);
		BrowserData GetBrowserData(string userSid);
	}
}
