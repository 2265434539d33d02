/*
 * Tests for the service host cover three things: expiry thresholds, the XML store of bundled
 * products, and a deployment run end to end. In the deployment test a package is downloaded from a
 * local HTTP listener and its installer is started. LocalServer sends one fixed byte array in
 * answer to every request. UncachedDownloaderFactory keeps downloads out of any shared cache, and
 * TempDir gives each test a fresh folder. The deployment test must download, wait for the
 * completion event and mark the file executable, and only then start it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Dalrotia.OE.ServiceHost;
using Dalrotia.OE.ServiceHost.AcpMessageRepository;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore.Interface;
using Xunit;

namespace Dalrotia.OE.ServiceHost.Tests
{
    public class ServiceHostJobTests
    {
        /// <summary>Serves one file over HTTP on 127.0.0.1 until disposed; counts requests.</summary>
        internal sealed class LocalServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public readonly string Prefix;
            /// <summary>
            /// Incremented with Interlocked because requests are answered on listener callback
            /// threads.
            /// </summary>
            public int Requests;

            public LocalServer(byte[] body)
            {
                // Random.Next excludes its upper bound, so the port is picked afresh from 20000 to
                // 39999 on each construction.
                Prefix = "http://127.0.0.1:" + new Random().Next(20000, 40000) + "/";
                listener.Prefixes.Add(Prefix);
                listener.Start();
                // The body travels as the async state, so each callback gets it without reading a
                // field.
                listener.BeginGetContext(OnContext, body);
            }

            private void OnContext(IAsyncResult result)
            {
                try
                {
                    // Once Dispose closes the listener, EndGetContext throws; the empty catch ends
                    // the callback chain there.
                    var context = listener.EndGetContext(result);
                    // Listening is re-armed before this request is answered, so the next request
                    // is accepted while the body is still being written.
                    listener.BeginGetContext(OnContext, result.AsyncState);
                    var body = (byte[])result.AsyncState;
                    Interlocked.Increment(ref Requests);
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception) { }
            }

            public void Dispose() => listener.Close();
        }

        /// <summary>The host's downloader factory without its download cache (which lives in the product's data folder).</summary>
        private sealed class UncachedDownloaderFactory : IFileDownloaderFactory
        {
            /// <summary>
            /// The useDownloadCache argument is ignored: every downloader is created with the cache
            /// off, so each test fetches from its own server.
            /// </summary>
            public Dalrotia.FileDownloader.IFileDownloader Create(bool useDownloadCache = true) => new FileDownloaderFactory().Create(false);
        }

        internal static string TempDir()
        {
            // A new GUID per call gives each test its own folder under the system temp path;
            // nothing here deletes it.
            var dir = Path.Combine(Path.GetTempPath(), "svchost-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ExpiryRules_30DayWindowAnd7DaySoon()
        {
            var logic = new ExpirationLogic();
            // A date 29 days ahead lies within the 30-day window, 31 days ahead does not, and a
            // date already past does not count as expiring.
            Assert.True(logic.WillExpire(DateTime.UtcNow.AddDays(29)));
            Assert.False(logic.WillExpire(DateTime.UtcNow.AddDays(31)));
            Assert.False(logic.WillExpire(DateTime.UtcNow.AddDays(-1)));
            // For five and a half days the test expects 6 days left, so a part day counts as a
            // whole one. That date falls in the 7-day soon range, while 8.5 days does not.
            Assert.Equal(6, logic.GetDaysLeft(DateTime.UtcNow.AddDays(5.5)));
            Assert.True(logic.WillExpireSoon(DateTime.UtcNow.AddDays(5.5)));
            Assert.False(logic.WillExpireSoon(DateTime.UtcNow.AddDays(8.5)));
        }

        [Fact]
        public void BundledProducts_WrittenAndReadBackFromXml()
        {
            var file = Path.Combine(TempDir(), "BundledProducts.xml");
            var storage = new BundledProductsStorage(file);
            storage.AddBundledProduct("antivirus", "http://127.0.0.1/av.exe", "a2V5", "a@b.c", "/silent", ProcessStartBehavior.StartInUserSession,
                new List<ReturnCodeAction>(), new List<BrowserDeploymentInfo>(), true, "u1", "b1", "AV");

            // A second storage on the same file reads the product back, so this shows it reached
            // the XML file and was not only held in memory.
            var product = Assert.Single(new BundledProductsStorage(file).GetBundledProducts());
            Assert.Equal("antivirus", product.ServiceIdentifier);
            Assert.Equal("http://127.0.0.1/av.exe", product.DownloadUri);
            Assert.Equal("b1", product.BundleId);
            // Removal goes through the first instance and is checked on that same instance.
            storage.RemoveBundledProduct("antivirus");
            Assert.Empty(storage.GetBundledProducts());
        }

        [Fact]
        public void Deployment_DownloadsPackageFromLocalServerAndRunsItsInstaller()
        {
            // The package's installer is the test's own command: a shell script that writes down its arguments.
            var payload = System.Text.Encoding.ASCII.GetBytes("#!/bin/sh\necho \"$@\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.ran\"\n" + new string('#', 100000));
            using (var server = new LocalServer(payload))
            {
                var dir = TempDir();
                var downloader = new MultiFileDownloader(new UncachedDownloaderFactory());
                MultiDownloadFileCompletedArgs completed = null;
                var done = new ManualResetEvent(false);
                // completed is assigned before done is set, so it is visible once WaitOne returns.
                downloader.DownloadsCompleted += (s, e) => { completed = e; done.Set(); };
                var package = new DownloadPackage { InstallId = Guid.NewGuid(), ServiceIdentifier = "antivirus", DownloadUri = new Uri(server.Prefix + "setup.exe"), DownloadPath = dir };

                downloader.DownloadAsync(new List<DownloadPackage> { package }, TimeSpan.Zero);

                // Waits up to 20 seconds for the single-package download to report completion.
                Assert.True(done.WaitOne(20000));
                // Results are keyed by the package's InstallId.
                var result = completed.Downloads[package.InstallId];
                Assert.Equal(Dalrotia.FileDownloader.CompletedState.Succeeded, result.State);
                Assert.Equal(payload, File.ReadAllBytes(result.FileName));

                // The installer run ApplicationInstaller makes once the file's Authenticode signature is verified (a script has none), in the service's context.
                System.Diagnostics.Process.Start("chmod", "+x " + result.FileName).WaitForExit();
                new InstallerExecutor(null, null, new Dalrotia.OE.WinCore.Utility.ProcessStarter(), new Dalrotia.OE.WinCore.Utility.WindowsInstallerServiceHelper())
                    .StartInstance(result.FileName, "/silent /lang=en", ProcessStartBehavior.RunInCurrentContextForced);
                // Polls every 50 ms, at most 400 times (20 seconds), for the script's .ran file.
                for (var i = 0; i < 400 && !File.Exists(result.FileName + ".ran"); i++) Thread.Sleep(50);
                // echo joins the two arguments with a space and adds a newline, which Trim drops,
                // so the text must equal the argument string.
                Assert.Equal("/silent /lang=en", File.ReadAllText(result.FileName + ".ran").Trim());
            }
        }
    }
}
