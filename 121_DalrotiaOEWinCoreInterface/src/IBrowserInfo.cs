/*
 * Contract for querying browsers: the name, version, major version, install state and executable
 * path of one Browser value, plus BrowserData lists, either for the browsers installed for a user
 * SID or for those a predicate selects.
 */
using System.Collections.Generic;
using Dalrotia.Acp.Resources.ConnectServices;

namespace Dalrotia.OE.WinCore.Interface
{
    public interface IBrowserInfo
    {
        string GetNameOf(Dalrotia.Acp.Resources.ConnectServices.Browser browser);

        string GetVersionOf(Dalrotia.Acp.Resources.ConnectServices.Browser browser);

        bool IsBrowserInstalled(Dalrotia.Acp.Resources.ConnectServices.Browser browser);

        string GetExecutablePathOf(Dalrotia.Acp.Resources.ConnectServices.Browser browser);

        List<BrowserData> GetInstalledBrowsersData(string userSid);

        List<BrowserData> GetBrowsersData(System.Func<Dalrotia.Acp.Resources.ConnectServices.Browser, bool> condition);

        string GetMajorVersionOf(Dalrotia.Acp.Resources.ConnectServices.Browser internetExplorer);
    }
}
