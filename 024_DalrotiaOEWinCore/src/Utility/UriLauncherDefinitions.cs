/*
 * Declares the browser-launching contracts. IUriLauncher opens a URI through an explicit browser
 * path, while IDefaultBrowser also resolves the browser executable and browser data per user SID.
 */
using Dalrotia.Acp.Resources.ConnectServices;

namespace Dalrotia.OE.WinCore.Utility
{
    using System;
    using Dalrotia.OE.WinCore.Interface;

    public interface IDefaultBrowser
    {
        void OpenSecure(Uri uriToOpen);

        string GetExecutablePath(string userSid);

        string GetExecutablePathForCurrentUser();

        BrowserData GetBrowserData(string userSid);
    }

    public interface IUriLauncher
    {
        void OpenSecure(string browserPath, Uri uriToOpen);
    }
}
