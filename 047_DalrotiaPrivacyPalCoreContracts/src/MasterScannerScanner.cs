/*
 * Identifiers for six scanners: browser cache, cookies, history, session input, chat logs and
 * application usage.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public enum MasterScannerScanner
    {
        BrowserCache,
        BrowserCookies,
        BrowserHistory,
        BrowserSessionInput,
        ChatLogs,
        ApplicationUsage
    };
}
