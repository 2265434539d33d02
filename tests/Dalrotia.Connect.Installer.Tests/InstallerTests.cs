/*
 * Exercises the installer's pieces against local fakes: package name parsing, offline and online
 * bundle lookup, bundle and browser extension deployment, backend tracking, licensing, signature
 * checking, and the program's headless commands. Backend calls go to a LocalServer, whose handler
 * picks an answer by path and which records every request for later assertions. Deployments and
 * appliers report through events raised off the test thread, so tests poll for the final event
 * with Local.Wait. Whole-program tests run the installer executable through Local.Run and read its
 * log or exit code, and the headless ones also listen on a named message channel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Dalrotia.Connect.Installer.Deployment;
using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Deployment.Bundle;
using Dalrotia.Connect.Installer.Deployment.Extension;
using Dalrotia.Connect.Installer.Deployment.Licensing;
using Dalrotia.Connect.Installer.REST;
using Dalrotia.Connect.Installer.REST.Authentication;
using Dalrotia.Connect.Installer.REST.Models;
using Dalrotia.Connect.Installer.Telemetry;
using Dalrotia.Connect.Installer.Utility;
using RestSharp;
using Xunit;

namespace Dalrotia.Connect.Installer.Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// Touches Local.Tools so that Local's static constructor prepends the tools folder to PATH
        /// before any test in this class runs.
        /// </summary>
        static InstallerTests() => _ = Local.Tools;

        [Fact]
        public void DmgNameGivesInstallParameters()
        {
            // The parts after the name are split at underscores, in this order: language, bundle
            // id, tracking id, token and download source. The language is normalized, so de-de
            // becomes de-DE.
            var info = PackageNameParser.Parse("connect_de-de_fass0_t1_tok9_bc.dmg");
            Assert.Equal(("de-DE", "fass0", "t1", "tok9", "bc"), (info.Language.Name, info.BundleId, info.TrackingId, info.Token, info.DownloadSource));

            // Every part after the name is optional; no language means en-US.
            var plain = PackageNameParser.Parse("connect.dmg");
            // A name without parts gives an empty bundle id.
            Assert.Equal(("en-US", ""), (plain.Language.Name, plain.BundleId));
        }

        [Fact]
        public void OfflineBundleComesFromTheBuiltInList()
        {
            // A known id resolves to its built-in bundle, whose two products carry marketing text.
            var prime = OfflineBundleResolver.ResolveBundle("aps10");
            Assert.Equal("Dalrotia Prime", prime.Name);
            Assert.Equal(new[] { "Antivirus Pro", "Phantom VPN Pro" }, prime.Products.Select(p => p.DisplayName));
            Assert.False(string.IsNullOrEmpty(prime.Products[0].Marketingtext));

            // An unknown id falls back to the default bundle, which has a single product.
            Assert.Equal("Free Antivirus", OfflineBundleResolver.ResolveBundle("unknown").Products.Single().DisplayName);
        }

        [Fact]
        public void NumericBundleIdThatNamesNoBundleGivesTheDefaultBundle()
        {
            // A numeric id that matches no bundle falls back in the same way.
            Assert.Equal("Free Antivirus", OfflineBundleResolver.ResolveBundle("99").Products.Single().DisplayName);
        }

        [Fact]
        public async System.Threading.Tasks.Task OnlineBundleIsReadFromTheBackend()
        {
            // Builds a JSON:API document for one app; every document lists av and vpn as related
            // apps.
            string App(string id, string attributes) => $"{{\"data\":{{\"id\":\"{id}\",\"type\":\"apps\",\"attributes\":{attributes}," +
                "\"relationships\":{\"apps\":{\"data\":[{\"type\":\"apps\",\"id\":\"av\"},{\"type\":\"apps\",\"id\":\"vpn\"}]}}}}";
            // The bundle and av paths have their own answers; any other request, which includes
            // /v2/apps/vpn, gets the vpn app.
            using (var server = new LocalServer((method, path, body) =>
                path == "/v2/apps/fass0" ? (200, App("fass0", "{\"type\":\"bundle\",\"resource\":{\"connect_display_name\":\"Suite\"}}"))
                : path == "/v2/apps/av" ? (200, App("av", "{\"type\":\"app\",\"prototype\":\"antivirus\",\"license_type\":\"paid\"}"))
                : (200, App("vpn", "{\"type\":\"app\",\"prototype\":\"vpn\",\"license_type\":\"free\"}"))))
            {
                var result = await new OnlineBundleResolver(new BackendApi(null, new RestClient(server.Url))).ResolveBundleAsync("fass0");
                // The bundle name comes from connect_display_name. Product names follow prototype
                // and license type: a paid antivirus and a free vpn give the two asserted names.
                var bundle = new OnlineBundleResolverResultConverter(new AppInfoCreator()).ToBundleInfo(result);
                Assert.Equal(("Suite", AppType.Bundle), (bundle.Name, bundle.Type));
                Assert.Equal(new[] { "Antivirus Pro", "Free Phantom VPN" }, bundle.Products.Select(p => p.DisplayName));
            }
        }

        [Fact]
        public void ProgramStartsWithBuiltInBundleWhenBackendRefuses()
        {
            // Every request is refused with 503.
            using (var server = new LocalServer((method, path, body) => (503, "")))
            {
                // The package name has an empty token between two underscores; backend_uri points
                // the program at the local server.
                var (exit, log) = Local.Run("connect_en_aps10_t1__bc.dmg", "-backend_uri", server.Url);
                Assert.Equal(0, exit);
                // Exactly one bundle request is made. The program then logs the fallback, still
                // loads the start view, and exits 0 after a cancel at the welcome view.
                Assert.Contains("GET /v2/apps/aps10", server.Requests.Single());
                Assert.Contains("fallback to hardcoded bundle resolver", log);
                Assert.Contains("UI load view Start", log);
                Assert.Contains("Event 'Connect Installer End': Type=Cancel, View=Welcome", log);
            }
        }

        [Fact]
        public void BundleOfTwoAppsIsDownloadedInstalledAndReported()
        {
            // Every download gets a body of PKG followed by its path.
            using (var server = new LocalServer((method, path, body) => (200, "PKG " + path)))
            {
                var auth = new FakeAuthorization();
                var bundle = new BundleInfo("b", "Two", AppType.Bundle, new List<IProductInfo>
                    { new FakeApp(AppPrototype.Antivirus, server.Url + "av.pkg"), new FakeApp(AppPrototype.SafeSearch, server.Url + "ss.pkg") });
                var apps = new List<AppPrototype> { AppPrototype.Antivirus, AppPrototype.SafeSearch };
                // Both apps are in the first list of the progress settings and the second list is
                // empty. ValidSignature accepts each downloaded package and FakeAuthorization
                // carries out each elevated install.
                var deployment = new BundleDeployment(bundle,
                    new BundleDeploymentProgressCalculator(new DeploymentProgressSettings(apps, new List<AppPrototype>())),
                    new ProductDeploymentFactory(new ValidSignature(), auth, new DeploymentTracker(Tracker.Instance)));
                var events = new List<ProductDeploymentProgressEventArgs>();
                // Events arrive on other threads, so the list is locked for both writes and reads.
                deployment.DeploymentStateChanged += (s, e) => { lock (events) events.Add(e); };

                deployment.Start();
                // The bundle's final event is the one without a ProductInfo.
                var end = Local.Wait(() => { lock (events) return events.FirstOrDefault(e => e.ProductInfo == null); });

                Assert.Equal(ProductDeploymentState.Finished, end?.AppDeploymentState);
                // Each app was installed by one elevated run whose arguments hold -install= and
                // name a .pkg file.
                Assert.Equal(2, auth.Started.Count(a => a.Contains("-install=") && a.Contains(".pkg")));
                var progress = events.Where(e => e.ProductInfo != null).Select(e => e.TotalProgress).ToList();
                // Total progress must never go down across the product events.
                Assert.Equal(progress.OrderBy(p => p), progress);
                // Antivirus has 70 of 72 shares (75% download, 25% install), SafeSearch 2 (install only).
                var halfInstalled = events.Last(e => e.ProductInfo?.Prototype == AppPrototype.SafeSearch && e.Progress == 50);
                // The 50 comes from the installer output that FakeAuthorization sends. 70/72 of
                // 100 is 97.22 and half of 2/72 of 100 is 1.39, so the total is about 98.61,
                // checked to two decimal places.
                Assert.Equal(70f / 72 * 100 + 0.5f * 2 / 72 * 100, halfInstalled.TotalProgress, 2);
            }
        }

        [Fact]
        public void ExtensionIsSideloadedForChromeAndFirefox()
        {
            // This temp folder acts as the file system root for FolderCopyClient, so the sideload
            // paths end up beneath it.
            var root = Local.Temp();
            using (var server = new LocalServer((method, path, body) => (200, "XPI")))
            {
                var browsers = new Browsers();
                // The package file comes from the local server, which answers XPI for any path.
                var info = new BrowserExtensionInfo(AppPrototype.SafeSearch, "chromeid", "ff@dalrotia.com", new Uri(server.Url + "x.xpi"),
                    "SafeSearch", "", null, browsers, browsers);
                var copy = new FolderCopyClient(root);
                var deployment = new BrowserExtensionDeployment(info, new DeploymentTracker(Tracker.Instance), new List<IExtensionDeployer>
                    { new ChromeExtensionDeployer(copy), new FirefoxExtensionDeployer(new FileDownloader.FileDownloader(new SomeDownloadCache()), copy) });
                ProductDeploymentProgressEventArgs end = null;
                // Only the event typed with ErrorInfo marks the end of the deployment.
                deployment.DeploymentStateChanged += (s, e) => { if (e is ProductDeploymentProgressEventArgs<ErrorInfo>) end = e; };

                deployment.Start();

                Assert.Equal(ProductDeploymentState.Finished, Local.Wait(() => end)?.AppDeploymentState);
                // The first deployer writes a JSON file named after the extension id that holds
                // external_update_url. The second downloads the package and copies it under its
                // id, so its content is the server's XPI.
                Assert.Contains("external_update_url", File.ReadAllText(root + BrowserInfo.Chrome.ExtensionSideloadPath + "/chromeid.json"));
                Assert.Equal("XPI", File.ReadAllText(root + BrowserInfo.FireFox.ExtensionSideloadPath + "/ff@dalrotia.com.xpi"));
            }
        }

        [Fact]
        public void ExtensionWhoseCopyFailsIsReportedFailed()
        {
            var browsers = new Browsers();
            var info = new BrowserExtensionInfo(AppPrototype.SafeSearch, "chromeid", "ff@dalrotia.com", new Uri("http://127.0.0.1/x.xpi"),
                "SafeSearch", "", null, browsers, browsers);
            // The elevated copy run never answers, so the copy times out.
            var copy = new ElevatedCopyClient(new FakeAuthorization(), new AppInstallerMessageReceiver()) { Timeout = TimeSpan.FromMilliseconds(200) };
            // FakeAuthorization replies only to runs that carry an install path, so the copy run
            // gets no messages and waits out the 200 ms timeout.
            var deployment = new BrowserExtensionDeployment(info, new DeploymentTracker(Tracker.Instance), new List<IExtensionDeployer> { new ChromeExtensionDeployer(copy) });
            ProductDeploymentProgressEventArgs end = null;
            deployment.DeploymentStateChanged += (s, e) => { if (e is ProductDeploymentProgressEventArgs<ErrorInfo>) end = e; };

            deployment.Start();

            // A failed copy must be reported as InstallationFailed.
            Assert.Equal(ProductDeploymentState.InstallationFailed, Local.Wait(() => end)?.AppDeploymentState);
        }

        [Fact]
        public async System.Threading.Tasks.Task BackendSignInAndDeployEndReport()
        {
            // Base64 with the trailing = characters removed.
            string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=');
            // An unsigned token whose payload carries device id dev1; the tracker reads that id
            // back for its app instance filter.
            var jwt = $"{B64("{\"alg\":\"none\"}")}.{B64("{\"did\":\"dev1\"}")}.sig";
            // The oauth path returns the full token for an authorization_code grant and tmp for
            // any other grant. The app instance query returns one pending instance, ai1, and every
            // other request gets an empty object.
            using (var server = new LocalServer((method, path, body) =>
                path == "/v2/oauth" ? (200, body.Contains("\"grant_type\":\"authorization_code\"") ? $"{{\"access_token\":\"{jwt}\",\"refresh_token\":\"r\"}}" : "{\"access_token\":\"tmp\"}")
                : path.StartsWith("/v2/app-instances?") ? (200, "{\"data\":[{\"id\":\"ai1\",\"type\":\"app-instances\",\"attributes\":{\"state\":\"pending\"}}]}")
                : (200, "{}")))
            {
                // Anonymous sign-in uses a client whose requests carry a temporary token, and that
                // token is itself obtained with the client secret.
                var anonymous = new AnonymousUserAuthenticator(new RestClient(server.Url)
                    { Authenticator = new TemporaryTokenAuthenticator(new RestClient(server.Url) { Authenticator = new ClientSecretAuthenticator() }) });
                // Tokens are kept through ElevatedAppProperties, whose elevated runs
                // FakeAuthorization records without answering.
                var composed = new ComposedAuthenticator(new Authenticator[] { anonymous }, new OAuthTokenStorage(new ElevatedAppProperties(new FakeAuthorization())));
                var tracker = new BackendDeploymentTracker(new BackendApi(composed, new RestClient(server.Url) { Authenticator = composed }));

                // A finished deploy is tracked first and a failed download second.
                await tracker.TrackDeployEndedAsync(AppPrototype.Vpn, ProductDeploymentState.Finished, false, 100, true);
                await tracker.TrackDeployEndedAsync(AppPrototype.Vpn, ProductDeploymentState.DownloadFailed, false, 30, false);

                var requests = string.Join("\n", server.Requests);
                // The device is registered with the temporary token, and then the app instance is
                // looked up for vpn and dev1 with the full token.
                Assert.Contains("POST /v2/devices Bearer tmp", requests);
                Assert.Contains($"GET /v2/app-instances?filter[app.service]=vpn&filter[device]=dev1 Bearer {jwt}", requests);
                // The finished deploy makes the single PUT, which sets ai1 active; the failed
                // download makes the last request, a DELETE of ai1.
                Assert.Contains("PUT /v2/app-instances/ai1", server.Requests.Single(r => r.StartsWith("PUT")));
                Assert.Contains("\"state\":\"active\"", server.Requests.Single(r => r.StartsWith("PUT")));
                Assert.StartsWith("DELETE /v2/app-instances/ai1", server.Requests.Last());
            }
        }

        [Fact]
        public void LicenseIsNotAppliedWhenBackendRefusesTheToken()
        {
            // Every request is refused with 403 access_denied.
            using (var server = new LocalServer((method, path, body) => (403, "{\"error\":\"access_denied\"}")))
            {
                var writer = new RecordingWriter();
                var applier = new TokenBasedLicenseApplier(AppPrototype.Vpn, new BackendApi(null, new RestClient(server.Url)), writer,
                    new AccountInfoApplier(new ProcessStartInfo("true")));
                ApplyLicenseFinishedEventArgs finished = null;
                applier.Finished += (s, e) => finished = e;

                applier.Apply();

                // The refusal must end in an error, with no account info written.
                Assert.NotNull(Local.Wait(() => finished)?.ErrorInfo);
                Assert.Null(writer.Written);
            }
        }

        [Fact]
        public void UnsignedPackageIsNotInstalled()
        {
            var package = Path.Combine(Local.Temp(), "app.pkg");
            // A plain text file, which carries no signature.
            File.WriteAllText(package, "not signed");
            var auth = new FakeAuthorization();
            var installer = new AppInstaller(new AppInstallerMessageReceiver(), auth, new PackageSignatureChecker());
            InstallationFinishedEventArgs finished = null;
            installer.Finished += (s, e) => finished = e;

            installer.InstallApp(package);

            // The real checker rejects the file: the result is Error with code 8888, and no
            // elevated run is started.
            Assert.Equal((InstallationResult.Error, 8888), (finished.Result, finished.ErrorCode));
            Assert.Empty(auth.Started);
        }

        [Fact]
        public void HeadlessCopyFileReportsOverTheChannel()
        {
            var dir = Local.Temp();
            File.WriteAllText(Path.Combine(dir, "account.json"), "{}");
            string result = null;
            using (var receiver = new AppInstallerMessageReceiver())
            {
                // Keeps the data of the last FileCopyFinished message; other message types leave
                // result unchanged.
                receiver.MessageReceived += (s, e) => result = e.MessageType == AppInstallerMessageType.FileCopyFinished ? e.MessageData : result;
                // The channel is named after the unique temp folder, so concurrent tests never
                // share it.
                receiver.Open("copy-" + Path.GetFileName(dir));

                // Runs without a package name; the copy command creates the missing sub folder and
                // reports SUCCESS over the channel.
                var (exit, _) = Local.Run(null, "-command=\"copyFile\"", $"-source=\"{dir}/account.json\"", $"-destination={dir}/sub/account.json", "-channel=copy-" + Path.GetFileName(dir));

                Assert.Equal((0, "SUCCESS"), (exit, result));
                Assert.Equal("{}", File.ReadAllText(Path.Combine(dir, "sub", "account.json")));
            }
        }

        [Fact]
        public void HeadlessWriteAndReadProperty()
        {
            var dir = Local.Temp();
            File.WriteAllText(Path.Combine(dir, "value"), "token-value");
            string value = null;
            using (var receiver = new AppInstallerMessageReceiver())
            {
                receiver.MessageReceived += (s, e) => value = e.MessageType == AppInstallerMessageType.PropertyRead ? e.MessageData : value;
                receiver.Open("prop-" + Path.GetFileName(dir));

                // The first run stores the file's content as property token and has no channel.
                // The second run reads the property from the same app_properties_path and sends it
                // over the channel as PropertyRead.
                Local.Run(null, "-command=\"writeProperty\"", $"-source=\"{dir}/value\"", "-property=token", "-app_properties_path", dir + "/props");
                Local.Run(null, "-command=\"readProperty\"", "-property=token", "-channel=prop-" + Path.GetFileName(dir), "-app_properties_path", dir + "/props");

                Assert.Equal("token-value", value);
            }
        }
    }
}
