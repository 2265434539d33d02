/*
 * Supplies fixed lists of digital-trace scanners and cleaners, each a process-based scanner or
 * cleaner built from a scan group and a name string. GetScanners returns nine scanners across six
 * groups and GetCleaners six cleaners, one for each of those groups, so every group among the
 * scanners has exactly one cleaner.
 */
using System.Collections.Generic;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Host.DigitalTraces;

namespace Dalrotia.PrivacyPal.Core.Host.Backends
{
    public class DigitalTracesBackend : IDigitalTracesBackend
    {
        /// <summary>
        /// Several scanners share the ApplicationUsage group, so one group can map to many scanners.
        /// Order here is the order callers get them in.
        /// </summary>
        public List<IDigitalTracesScanner> GetScanners()
        {
            // Each call builds new scanner objects, so lists from two calls share no instances. A
            // caller filtering by ScanGroup() gets one scanner for BrowserCache, and four for
            // ApplicationUsage in the order MSOfficeHistoryScanner, WindowsHistoryScanner,
            // ApplicationHistoryScanner, ExplorerHistoryScanner.
            return new List<IDigitalTracesScanner>
                       {
                           new DigitalTracesProcessScanner(MasterScannerScanner.BrowserCache, "BrowserCacheScanner"),
                           new DigitalTracesProcessScanner(MasterScannerScanner.BrowserCookies, "BrowserCookiesScanner"),
                           new DigitalTracesProcessScanner(MasterScannerScanner.BrowserHistory, "BrowserHistoryScanner"),
                           new DigitalTracesProcessScanner(MasterScannerScanner.BrowserSessionInput, "BrowserSessionInputScanner"),
                           new DigitalTracesProcessScanner(MasterScannerScanner.ChatLogs, "ChatLogsSkypeScanner"),
                           new DigitalTracesProcessScanner(MasterScannerScanner.ApplicationUsage, "MSOfficeHistoryScanner"),
                           new DigitalTracesProcessScanner(MasterScannerScanner.ApplicationUsage, "WindowsHistoryScanner"),
                           new DigitalTracesProcessScanner(MasterScannerScanner.ApplicationUsage, "ApplicationHistoryScanner"),
                           new DigitalTracesProcessScanner(MasterScannerScanner.ApplicationUsage, "ExplorerHistoryScanner")
                       };
        }

        /// <summary>
        /// There are fewer cleaners than scanners. All four ApplicationUsage scanners share the single
        /// ApplicationUsageCleaner, so a group is not a one-to-one key between the two lists.
        /// </summary>
        public List<IDigitalTracesCleaner> GetCleaners()
        {
            // Also built fresh on each call, with groups in the same order as GetScanners, yet a
            // match by position holds only for the first five entries: index 5 pairs
            // MSOfficeHistoryScanner with ApplicationUsageCleaner, and scanner indexes 6 to 8 have
            // no cleaner at their position.
            return new List<IDigitalTracesCleaner>
                       {
                           new DigitalTracesProcessCleaner(MasterScannerScanner.BrowserCache, "BrowserCacheCleaner"),
                           new DigitalTracesProcessCleaner(MasterScannerScanner.BrowserCookies, "BrowserCookiesCleaner"),
                           new DigitalTracesProcessCleaner(MasterScannerScanner.BrowserHistory, "BrowserHistoryCleaner"),
                           new DigitalTracesProcessCleaner(MasterScannerScanner.BrowserSessionInput, "BrowserSessionInputCleaner"),
                           new DigitalTracesProcessCleaner(MasterScannerScanner.ChatLogs, "ChatLogsSkypeCleaner"),
                           new DigitalTracesProcessCleaner(MasterScannerScanner.ApplicationUsage, "ApplicationUsageCleaner")
                       };
        }
    }
}
