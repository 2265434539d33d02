/*
 * Two fault-path tests run on hand-written doubles. The first drives SynchronizedDownloader over
 * Downloads, which records every package list it starts and, when cancelled, reports completion as
 * Cancelled 200 ms later on a pool thread; the second Start must wait for that completion before
 * it begins. The second builds DesktopApplications from an empty manifest, a matcher for one
 * display name, uninstall-key repositories backed by per-hive lists, and two logged-on users. It
 * checks that a machine-wide install still resolves for the current user while another user's hive
 * holds the same app.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.FileDownloader;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore.Interface;
using Microsoft.Win32;
using RegistryView = Dalrotia.OE.WinCore.Interface.RegistryView;
using Xunit;

namespace Dalrotia.OE.ServiceHost.Tests
{
    public class ServiceHostFaultTests
    {
        // Deploy downloads: cancelling the running download lets the next queued package list start.
        [Fact]
        public void Download_CancellingTheRunningOneStartsTheQueuedOne()
        {
            // The double records started lists in order, so the test can see which download began
            // and when.
            var downloads = new Downloads();
            var downloader = new SynchronizedDownloader(downloads);
            var antivirus = Packages("antivirus");
            var vpn = Packages("vpn");

            // The first list starts at once, and the second Start is expected to wait behind it.
            downloader.Start(antivirus);
            downloader.Start(vpn);
            // Cancel returns 1, meaning one running download matched the service identifier
            // antivirus.
            Assert.Equal(1, downloader.Cancel("antivirus"));

            // The first list to start must be the antivirus list itself, compared by reference.
            Assert.True(downloads.Started.TryTake(out var first, 5000));
            Assert.Same(antivirus, first);
            // The vpn list appears only after the cancelled completion arrives about 200 ms later,
            // hence the 5-second wait.
            Assert.True(downloads.Started.TryTake(out var next, 5000));
            Assert.Same(vpn, next);
        }

        // Installed apps: an app installed for all users stays installed for the current user when another
        // logged-on user also has it in his own hive.
        [Fact]
        public void InstalledApps_AMachineWideAppStaysInstalledWhenAnotherUserAlsoHasIt()
        {
            // Only the machine-wide entry has an InstallLocation; the other user's entry has none,
            // so the asserted path proves which entry won.
            var app = new AppInfo { DisplayName = "Dalrotia VPN", DisplayVersion = "2.1", InstallLocation = @"C:\Program Files\VPN" };
            var repositories = new Repositories();
            // A null SID stands for the machine hive in the Repositories double.
            repositories.Add(null, app);
            repositories.Add("S-1-5-21-other", new AppInfo { DisplayName = "Dalrotia VPN", DisplayVersion = "2.1", UserSid = "S-1-5-21-other" });
            // The current user is listed last, which makes it the active session with id 2.
            var applications = new DesktopApplications(new Manifest(), new Matcher(), repositories, new Sessions("S-1-5-21-other", "S-1-5-21-current"));

            // Start must report success before any lookup is made.
            Assert.True(applications.Start());

            // If the app is not found, ?. yields null and the comparison fails.
            Assert.Equal(@"C:\Program Files\VPN", applications.GetAppInfo("vpn", "S-1-5-21-current")?.InstallLocation);
        }

        /// <summary>
        /// Each list holds one package with a fresh InstallId; the loopback URI is never fetched
        /// because the double does not download.
        /// </summary>
        private static List<DownloadPackage> Packages(string serviceIdentifier) =>
            new List<DownloadPackage> { new DownloadPackage { InstallId = Guid.NewGuid(), ServiceIdentifier = serviceIdentifier, DownloadUri = new Uri("http://127.0.0.1/" + serviceIdentifier + ".exe"), DownloadPath = "." } };

        /// <summary>The multi-file downloader's behaviour: a cancelled download still completes (as cancelled), a little later on another thread.</summary>
        private sealed class Downloads : IMultiFileDownloader
        {
            public readonly BlockingCollection<List<DownloadPackage>> Started = new BlockingCollection<List<DownloadPackage>>();
            /// <summary>
            /// This holds the list from the latest DownloadAsync, and Cancel reports on it.
            /// </summary>
            private List<DownloadPackage> running;
            public event EventHandler<MultiDownloadFileCompletedArgs> DownloadsCompleted;
            /// <summary>
            /// Progress subscriptions are accepted and discarded.
            /// </summary>
            public event EventHandler<MultiDownloadFileProgressChangedArgs> DownloadsProgressChanged { add { } remove { } }

            public void DownloadAsync(List<DownloadPackage> packageItems, TimeSpan progressUpdateInterval)
            {
                running = packageItems;
                Started.Add(packageItems);
            }

            public void Cancel()
            {
                // There is one Cancelled result per package, keyed by InstallId as in the package
                // list.
                var cancelled = running.ToDictionary(p => p.InstallId, p => new DownloadFileCompletedArgs(CompletedState.Cancelled, p.DownloadPath, p.DownloadUri, TimeSpan.Zero, 100, 10, null));
                // The completion arrives after Cancel has returned and on another thread, so the
                // downloader must start the queued list from the event and not from Cancel.
                ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(200); DownloadsCompleted?.Invoke(this, new MultiDownloadFileCompletedArgs(cancelled)); });
            }
        }

        private sealed class Manifest : IManifestReader
        {
            public event EventHandler<ManifestUpdatedEventArgs> ManifestUpdated { add { } remove { } }
            public event EventHandler ManifestValidationError { add { } remove { } }
            /// <summary>
            /// The manifest is an empty dictionary, and its events are never raised.
            /// </summary>
            public ServiceModelDictionary GetServiceModelDictionary() => new ServiceModelDictionary();
        }

        private sealed class Matcher : IAppInfoServiceMatcher
        {
            /// <summary>
            /// Only this display name maps to "vpn"; every other entry has no service id.
            /// </summary>
            public string GetServiceIdByAppInfo(AppInfo appInfo) => appInfo.DisplayName == "Dalrotia VPN" ? "vpn" : null;
            public void UpdateRules(Dictionary<string, ServiceModel> serviceModelDictonary) { }
        }

        /// <summary>The uninstall keys: the machine's (user null) and each user's hive, as lists of entries.</summary>
        private sealed class Repositories : IAppInfoRepositoryFactory
        {
            private readonly Dictionary<string, List<AppInfo>> hives = new Dictionary<string, List<AppInfo>>();

            public void Add(string userSid, AppInfo app)
            {
                // Null SIDs are stored under the empty string because a Dictionary key cannot be
                // null.
                if (!hives.ContainsKey(userSid ?? "")) hives[userSid ?? ""] = new List<AppInfo>();
                hives[userSid ?? ""].Add(app);
            }

            /// <summary>
            /// Every 64-bit view and every unknown hive gets an empty list, so each entry is seen
            /// through one view only; repositories for the same hive share one list.
            /// </summary>
            public IAppInfoRepository CreateRegistryAppInfoRepository(RegistryHive registryHive, string registryPath, RegistryView registryView, string userSid = null, string keySubpath = null) =>
                new Repository(registryView == RegistryView.View64 || !hives.ContainsKey(userSid ?? "") ? new List<AppInfo>() : hives[userSid ?? ""]);
        }

        private sealed class Repository : IAppInfoRepository
        {
            private readonly List<AppInfo> apps;
            public Repository(List<AppInfo> apps) => this.apps = apps;
            public event EventHandler<AppInfoEventArgs> AppInfoAdded { add { } remove { } }
            public event EventHandler<AppInfoEventArgs> AppInfoRemoved { add { } remove { } }
            public event EventHandler<AppInfoChangeEventArgs> AppInfoChanged { add { } remove { } }
            /// <summary>
            /// This returns the shared list itself, and no add, remove or change event ever fires.
            /// </summary>
            public IEnumerable<AppInfo> GetAppInfos() => apps;
            public void Start() { }
            public void Stop() { }
            public void Dispose() { }
        }

        /// <summary>Logged-on users in session order; the last one is the active session.</summary>
        private sealed class Sessions : ISessionManager
        {
            private readonly string[] userSids;
            public Sessions(params string[] userSids) => this.userSids = userSids;
            public event EventHandler<ActiveSessionChangedEventArgs> ActiveSessionChanged { add { } remove { } }
            public event EventHandler<SessionChangedEventArgs> LogOn { add { } remove { } }
            public event EventHandler<SessionChangedEventArgs> LogOff { add { } remove { } }
            public void OnSessionChange(int sessionId, System.ServiceProcess.SessionChangeReason reason) { }
            /// <summary>
            /// The active session is the last SID, with an id equal to the number of users.
            /// </summary>
            public Session GetActiveSession() => new Session(userSids.Last(), userSids.Length, true);
            public void Initialize() { }
            /// <summary>
            /// Session ids run from 1 to the number of users.
            /// </summary>
            public List<uint> GetActiveSessions() => Enumerable.Range(1, userSids.Length).Select(i => (uint)i).ToList();
            /// <summary>
            /// The id is the SID's position plus one, so an unknown SID gets id 0.
            /// </summary>
            public Session GetSessionByUserSid(string userSid) => new Session(userSid, Array.IndexOf(userSids, userSid) + 1, true);
            /// <summary>
            /// Ids are 1-based; an id outside 1..n throws.
            /// </summary>
            public string GetUserSidBySessionId(int sessionId) => userSids[sessionId - 1];
            public List<Session> GetAllSessions() => userSids.Select((sid, i) => new Session(sid, i + 1, true)).ToList();
        }
    }
}
