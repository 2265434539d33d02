/*
 * Tests for shared core pieces: token and manifest persistence, queued analytics events, JSON web
 * token decoding, and the anonymous-to-registered announcement. They also cover template filling,
 * reading a browser's profiles.ini and extensions.json, and product lookups through the registry.
 * Each test works in its own temp folder, which the constructor sets as the shared settings path
 * and Dispose removes. The fakes at the end replace the registry, connection monitor, HTTP
 * transport, authenticator and browser paths with in-memory versions that the tests drive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dalrotia.OE.BrowserExtensionConnector;
using Dalrotia.OE.DropboxConnector;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Mixpanel.NET;
using Mixpanel.NET.Events;
using ServiceStack.Text;
using Xunit;

namespace Dalrotia.OE.Tests
{
    public class WinCoreTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "oe-tests-" + Guid.NewGuid().ToString("N"));

        public WinCoreTests()
        {
            Directory.CreateDirectory(dir);
            // The instance is static, so the settings path changes process-wide for the test's
            // duration.
            OeSharedSettingsAccessor.Instance = new OeSharedSettingsAccessor { Path = dir };
        }

        public void Dispose() => Directory.Delete(dir, true);

        // OAuth token and its expiry kept in the settings file, read back by a new provider.
        [Fact]
        public void OAuthTokenAndExpiryAreStoredAndReadBack()
        {
            var file = Path.Combine(dir, DataStorage.DefaultSettingsFileName);
            var expiry = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // Setting the properties writes them to the file; nothing else is called before a new
            // provider reads it.
            new TokenProvider(new DataStorage(file)) { OauthAccessToken = "abc", OuathAccessTokenExpirationDate = expiry };

            var reread = new TokenProvider(new DataStorage(file));
            Assert.Equal("Bearer abc", reread.GetAccessTokenAsBearer());
            // Compared in UTC, since the value read back may carry another DateTimeKind.
            Assert.Equal(expiry, reread.OuathAccessTokenExpirationDate.Value.ToUniversalTime());
            reread.DeleteOauthAccessToken();
            // After deletion a fresh provider returns an empty string, not null.
            Assert.Equal(string.Empty, new TokenProvider(new DataStorage(file)).GetAccessTokenAsBearer());
        }

        // The manifest cache keeps what was written; a manifest whose signature does not verify is refused.
        [Fact]
        public void ManifestIsCachedAndUnsignedManifestIsRefused()
        {
            var storage = new ManifestStorage(new DataStorage(Path.Combine(dir, "manifest.avdata")));
            // data is itself a JSON document carried as an escaped string, and the signature is
            // base64.
            var manifest = "{\"data\":\"{\\\"checksum\\\":\\\"c1\\\",\\\"apps\\\":[]}\",\"signature\":\"" + Convert.ToBase64String(new byte[256]) + "\"}";
            // Writing succeeds without any signature check; refusing is left to IsSignatureValid
            // alone.
            Assert.True(storage.WriteManifestData(manifest));

            var loaded = storage.LoadManifestData();
            // The loaded map holds data as the unescaped inner JSON text.
            Assert.Equal("{\"checksum\":\"c1\",\"apps\":[]}", loaded["data"]);
            Assert.False(new ManifestSignatureValidator().IsSignatureValid(loaded));
            // The backend's update check carries the cached manifest's checksum.
            Assert.Equal("c1", new ManifestCheckUpdateMessagePayloadFactory(storage).CreateUpdateMessagePayload(false).ManifestChecksum);
        }

        // Offline events are queued and sent once the connection monitor reports the machine online.
        [Fact]
        public void MixpanelEventsAreQueuedWhileOfflineAndSentWhenOnline()
        {
            var monitor = new FakeConnectionMonitor();
            var http = new RecordingMixpanelHttp();
            // The tracker watches the injected monitor, whose status keeps its default until Raise
            // is called.
            var tracker = new MixpanelEventTracker(OeProductInfo.Instance, monitor)
            {
                EventTrackerEnabled = true,
                MixpanelTrackingToken = "token",
            };
            // The recording HTTP transport replaces the network, and UseGet sends each event as a
            // query string.
            tracker.EventTracker = new MixpanelTracker("token", http, new TrackerOptions { UseGet = true });

            tracker.TrackEventSync("Launcher Test", new Dictionary<string, string> { { "Key", "Value" } });
            // Nothing is sent before the monitor reports Online; the event waits in the queue.
            Assert.Empty(http.Queries);

            // Raise runs the handlers on this thread and the query is read right after, so the
            // queue must be flushed during the call.
            monitor.Raise(InternetConnectionStatus.Online);
            // The query is "data=" plus the URL-escaped base64 of the event JSON. These steps undo
            // each layer in reverse order.
            var data = Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(http.Queries.Single().Substring("data=".Length))));
            var sent = JsonObject.Parse(data);
            Assert.Equal("Launcher Test", sent["event"]);
            Assert.Contains("\"Key\":\"Value\"", data);
        }

        // A JSON web token's payload is decoded; a text that is no token is refused.
        [Fact]
        public void JsonWebTokenPayloadIsDecoded()
        {
            // In base64url, '+' and '/' become '-' and '_', and the trailing '=' padding is cut.
            string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // Header, payload and a signature part are joined by dots, and uid and did fill UserId
            // and DeviceId.
            var token = new JsonWebToken<JwtPayloadData>(Part("{\"alg\":\"none\"}") + "." + Part("{\"uid\":\"u1\",\"did\":\"d1\"}") + ".sig");

            Assert.Equal("u1", token.Payload.UserId);
            Assert.Equal("d1", token.Payload.DeviceId);
            // Text without the dot-separated parts is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new JsonWebToken<JwtPayloadData>("no-token"));
        }

        // A token whose base64url parts hold '-' and '_', as most real tokens do, is decoded.
        [Fact]
        public void JsonWebTokenWithUrlSafeCharactersIsDecoded()
        {
            var token = new JsonWebToken<JwtPayloadData>("eyJhbGciOiJub25lIn0.eyJ1aWQiOiI_Pj8-In0.sig");
            // Reading this value requires '-' and '_' to be turned back before base64 decoding.
            Assert.Equal("?>?>", token.Payload.UserId);
        }

        // An anonymous user whose authentication brings a registered token is announced as registered.
        [Fact]
        public void AuthenticationOfAnAnonymousUserWithARegisteredTokenIsAnnounced()
        {
            var tokens = new TokenProvider(new DataStorage(Path.Combine(dir, DataStorage.DefaultSettingsFileName)))
                { OauthAccessToken = "eyJhbGciOiJub25lIn0.eyJhbm9uIjp0cnVlfQ.sig", OuathAccessTokenExpirationDate = DateTime.UtcNow.AddDays(-1) };
            var authenticator = new FakeAuthenticator();
            // The fake serves both as the authenticator and as the notifier.
            var validator = new AcpOauthValidator(authenticator, tokens, authenticator, new IOauthFlowInterceptor[0]);
            var announced = false;
            validator.AnonymousToRegistered += (sender, args) => announced = true;

            validator.AuthenticateAsync();
            // Finish raises AuthenticationFinished on this thread, so the announcement has
            // happened by the next line.
            authenticator.Finish(new AcpOAuthToken { AccessToken = "eyJhbGciOiJub25lIn0.eyJ1aWQiOiJ1MSIsImFub24iOmZhbHNlfQ.sig", ExpiresIn = 3600 });
            Assert.True(announced);
        }

        // A notification template gets its {{key}} placeholders filled; unknown placeholders stay.
        [Fact]
        public void MustacheTemplateFillsItsPlaceholders()
        {
            var html = Dalrotia.OE.UiCore.MustacheTemplate.FromString("<b>{{title}}</b> {{title}} {{other}}")
                .Compile(new Dictionary<string, string> { { "title", "Hi" } });
            // Every occurrence of a known key is replaced, and a key missing from the dictionary
            // is left as written.
            Assert.Equal("<b>Hi</b> Hi {{other}}", html);
        }

        // The default Firefox profile is found in profiles.ini.
        [Fact]
        public void FirefoxDefaultProfileIsReadFromProfilesIni()
        {
            var ini = Path.Combine(dir, "profiles.ini");
            // Profile1 is the one marked Default=1. Profile0 comes first and must be skipped.
            File.WriteAllText(ini, "[General]\nStartWithLastProfile=1\n\n[Profile0]\nName=other\nIsRelative=1\nPath=Profiles/a.other\n\n[Profile1]\nName=default\nIsRelative=1\nPath=Profiles/b.default\nDefault=1\n");

            var profile = FirefoxProfileInfo.GetDefaultProfileInfo(ini);
            Assert.True(profile.IsRelative);
            // The path comes back as written in the file, with forward slashes and not joined to
            // any folder.
            Assert.Equal("Profiles/b.default", profile.Path);
        }

        // Dropbox counts as installed for a user only when the registry path holds Dropbox.exe.
        [Fact]
        public void DropboxIsInstalledOnlyWhenItsExecutableExists()
        {
            var registry = new FakeRegistry();
            var productInfo = new DropboxProductInfo(registry, SystemIOWrapper.Instance);
            // The fake keys values as "keyPath|valueName".
            registry.Values[@"HKEY_USERS\S-1-5-21-1\Software\Dropbox|InstallPath"] = dir;
            // The install path exists but does not hold the executable yet, so the product does
            // not count as installed.
            Assert.False(productInfo.IsInstalledForUser("S-1-5-21-1"));

            File.WriteAllText(Path.Combine(dir, "Dropbox.exe"), string.Empty);
            Assert.True(productInfo.IsInstalledForUser("S-1-5-21-1"));
            // An empty SID is refused with ArgumentException rather than answered.
            Assert.Throws<ArgumentException>(() => productInfo.IsInstalledForUser(string.Empty));
        }

        // Speedup's control center is found through the install path the registry gives.
        [Fact]
        public void SpeedupControlCenterIsFoundInTheInstallPath()
        {
            var registry = new FakeRegistry();
            var productInfo = new Dalrotia.OE.SpeedupConnector.SpeedupProductInfo(registry, SystemIOWrapper.Instance);
            // With no registry value the path is null.
            Assert.Null(productInfo.ControlCenterPath);

            registry.Values[@"HKEY_LOCAL_MACHINE\SOFTWARE\DalrotiaSpeedup\DalrotiaSpeedup|PATH"] = dir;
            var exe = Path.Combine(dir, "quaneto_internetsecuritysuite.exe");
            File.WriteAllText(exe, string.Empty);
            // The second read sees the new registry value and file, so the path is worked out on
            // each read.
            Assert.Equal(exe, productInfo.ControlCenterPath);
        }

        // The Firefox monitor reads the add-ons of the profile's extensions.json.
        [Fact]
        public void FirefoxExtensionsAreReadFromExtensionsJson()
        {
            var json = Path.Combine(dir, "extensions.json");
            // The second add-on has no id, and only the one with an id is listed.
            File.WriteAllText(json, "{\"addons\":[{\"id\":\"abs@dalrotia.com\",\"active\":true},{\"name\":\"no id\"}]}");
            var monitor = new Dalrotia.OE.BrowserExtension.FirefoxBrowserExtensionMonitor(new FirefoxPaths(json),
                new FileWatcher(new EventAggregator<FileSystemEventArgs>()), SystemIOWrapper.Instance);
            var changed = new System.Threading.ManualResetEventSlim();
            monitor.ExtensionsChanged += (sender, args) => changed.Set();

            Assert.True(monitor.Start());
            // Waits up to 10 seconds for the monitor to read the file and report a change.
            Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("abs@dalrotia.com", monitor.BrowserExtensionInfos.Single().Key);
            monitor.Stop();
        }

        private sealed class FirefoxPaths : Dalrotia.OE.BrowserExtension.IFirefoxInfo
        {
            private readonly string extensionsJson;
            public FirefoxPaths(string extensionsJson) { this.extensionsJson = extensionsJson; }
            /// <summary>
            /// Only these paths are used: the extensions file and its folder, which serves as the
            /// profile. The rest return null.
            /// </summary>
            public string GetExtensionsPreferencesFilePath() => extensionsJson;
            public string GetBrowserName() => "Firefox";
            public string GetMozillaPath() => null;
            public string GetProfilesRootPath() => null;
            public string GetProfilesConfigFilePath() => null;
            public string GetDefaultProfilePath() => Path.GetDirectoryName(extensionsJson);
            public string GetExtensionPath(string extensionId) => null;
            public string GetCookiePath() => null;
        }

        private sealed class FakeAuthenticator : IAcpAuthenticator, IAcpOauthNotifier
        {
            public event EventHandler<AcpOAuthEventArgs> AuthenticationFinished;
            public event EventHandler<AcpOAuthEventArgs> NotificationReceived { add { } remove { } }
            /// <summary>
            /// Ends the pretend OAuth flow with the given token and raises the event on the
            /// caller's thread.
            /// </summary>
            public void Finish(AcpOAuthToken token) => AuthenticationFinished?.Invoke(this, new AcpOAuthEventArgs(token));
            public void AuthenticateAsync(string partnerId) { }
            public void AuthenticateWithCustomKitTokenAsync(string partnerId, string customKitToken) { }
            public void AuthenticateWithCustomKitAndPermanentTokenAsync(string customKitToken, string permanentToken) { }
            public void RefreshAuthenticationAsync(string partnerId, string refreshToken) { }
        }

        private sealed class FakeConnectionMonitor : IInternetConnectionMonitor
        {
            public event EventHandler<StatusChangedEventArgs<InternetConnectionStatus>> StatusChanged;
            public InternetConnectionStatus LastKnownStatus { get; private set; }
            public void InitializeAsync() { }
            /// <summary>
            /// LastKnownStatus is set inside the argument before any handler runs, so handlers see
            /// the new status.
            /// </summary>
            public void Raise(InternetConnectionStatus status) => StatusChanged?.Invoke(this, new StatusChangedEventArgs<InternetConnectionStatus>(LastKnownStatus = status));
        }

        private sealed class RecordingMixpanelHttp : IMixpanelHttp
        {
            public List<string> Queries { get; } = new List<string>();
            /// <summary>
            /// Both calls record what they would send and return "1".
            /// </summary>
            public string Get(string uri, string query) { Queries.Add(query); return "1"; }
            public string Post(string uri, string body) { Queries.Add(body); return "1"; }
        }

        private sealed class FakeRegistry : IRegistryAccess
        {
            public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
            public Microsoft.Win32.RegistryHive RegistryHive { get; set; }
            public string GetValue(string keyPath, string valueName) => Values.TryGetValue(keyPath + "|" + valueName, out var v) ? v : null;
            /// <summary>
            /// The registry view is ignored, and all views share one dictionary.
            /// </summary>
            public string GetValue(string keyPath, string valueName, RegistryView registryView) => GetValue(keyPath, valueName);
            public void SetValue(string keyPath, string valueName, object value, RegistryView registryView) => Values[keyPath + "|" + valueName] = value?.ToString();
            public void DeleteValue(string keyPath, string valueName) => Values.Remove(keyPath + "|" + valueName);
            /// <summary>
            /// True only for a key with a value directly under it; subkeys are not seen.
            /// </summary>
            public bool KeyExists(string keyPath, RegistryView registryView) => Values.Keys.Any(k => k.StartsWith(keyPath + "|"));
            public void CreateKey(string keyPath, RegistryView registryView) { }
            public void CreatePath(string keyPath, RegistryView registryView) { }
            /// <summary>
            /// No subkeys are ever reported.
            /// </summary>
            public string[] GetSubKeys(string keyPath, RegistryView registryView) => new string[0];
            public IEnumerable<string> GetSubKeyPaths(string keyPath, RegistryView registryView) => new string[0];
        }
    }
}
