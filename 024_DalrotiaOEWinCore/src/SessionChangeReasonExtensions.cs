// The session-change helper the connectors call (first commit lacks it).
using System.ServiceProcess;

namespace Dalrotia.OE.WinCore.Extensions
{
    public static class SessionChangeReasonExtensions
    {
        /// <summary>A change that gives a user a session to work in: logon, unlock, or a console or remote connect.</summary>
        public static bool IsKindOfLogin(this SessionChangeReason reason)
        {
            return reason == SessionChangeReason.SessionLogon || reason == SessionChangeReason.SessionUnlock ||
                   reason == SessionChangeReason.ConsoleConnect || reason == SessionChangeReason.RemoteConnect;
        }
    }
}

namespace Dalrotia.OE.WinCore.Extensions
{
    using System.Collections.Generic;
    using System.Linq;

    public static class ListDifferenceExtensions
    {
        /// <summary>The items of this list that the previous one did not have.</summary>
        public static IEnumerable<T> WhatIsAdded<T>(this IEnumerable<T> current, IEnumerable<T> previous) =>
            current.Except(previous ?? Enumerable.Empty<T>());

        /// <summary>The items of the previous list that this one no longer has.</summary>
        public static IEnumerable<T> WhatIsRemoved<T>(this IEnumerable<T> current, IEnumerable<T> previous) =>
            (previous ?? Enumerable.Empty<T>()).Except(current);
    }
}

namespace Dalrotia.OE.WinCore.Extensions
{
    using System.Collections.Generic;

    public static class DictionaryExtensions
    {
        /// <summary>The value of the key, or the given default when the key is missing.</summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue) =>
            dictionary.TryGetValue(key, out var value) ? value : defaultValue;
    }
}

namespace Dalrotia.OE.WinCore
{
    using Dalrotia.OE.WinCore.Interface;
    using AcpBrowser = Dalrotia.Acp.Resources.ConnectServices.Browser;

    /// <summary>Between the product's own Browser names and the ACP resources' ones.</summary>
    public static class BrowserExtensions
    {
        public static AcpBrowser ToAcpBrowser(this Browser browser) =>
            browser == Browser.Chrome ? AcpBrowser.GoogleChrome : browser == Browser.Firefox ? AcpBrowser.MozillaFirefox :
            browser == Browser.InternetExplorer ? AcpBrowser.InternetExplorer : AcpBrowser.Unknown;

        public static Browser ToOeBrowser(this AcpBrowser browser) =>
            browser == AcpBrowser.GoogleChrome ? Browser.Chrome : browser == AcpBrowser.MozillaFirefox ? Browser.Firefox :
            browser == AcpBrowser.InternetExplorer ? Browser.InternetExplorer : Browser.NoBrowser;
    }
}
