using System.Collections.Generic;
using Dalrotia.Acp.Resources.ConnectServices;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Browser facts, keyed by Browser value; the installed list is per user SID.
    /// </summary>
    public interface IBrowserInfo
    {
        string GetNameOf(Browser browser);

        string GetVersionOf(Browser browser);

        bool IsBrowserInstalled(Browser browser);

        string GetExecutablePathOf(Browser browser);

        List<BrowserData> GetInstalledBrowsersData(string userSid);

        /// <summary>
        /// Returns data for every browser that matches the condition.
        /// </summary>
        List<BrowserData> GetBrowsersData(System.Func<Dalrotia.Acp.Resources.ConnectServices.Browser, bool> condition);

        string GetMajorVersionOf(Browser internetExplorer);
    }
}
