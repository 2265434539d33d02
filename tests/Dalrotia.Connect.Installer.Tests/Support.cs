/*
 * Test helpers for the installer tests: a locator for the tools folder and PATH, temp folders, a
 * runner for the installer executable, a polling wait, a local HTTP server, and fakes for app
 * info, authorization, signature checks, copying, browser state and account info writing. The
 * fakes answer at once and record what they were asked, so tests can assert on Started, Requests
 * or Written afterwards. FakeAuthorization links elevated runs to the installer message channel by
 * sending installer messages over the channel named in the arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dalrotia.Connect.Installer;
using Dalrotia.Connect.Installer.Deployment;
using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Deployment.Extension;
using Dalrotia.Connect.Installer.Deployment.Licensing;
using Dalrotia.Connect.Installer.Security;
using Dalrotia.Connect.Installer.Utility;

namespace Dalrotia.Connect.Installer.Tests
{
    internal static class Local
    {
        /// <summary>
        /// The tools folder, found by walking up from the test output folder to the first ancestor
        /// that holds a stubs folder.
        /// </summary>
        public static readonly string Tools;

        static Local()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            // PATH entries are joined with a colon, the Unix separator, and the tools folder comes
            // first, so its programs win over any with the same name.
            Tools = Path.Combine(dir.FullName, "stubs", "Xamarin.Mac", "tools");
            // hdiutil stand-in for PackageInfo.Current in this process; no disk image is attached.
            Environment.SetEnvironmentVariable("PATH", Tools + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        public static string Temp()
        {
            // Each call gives a fresh folder, which nothing here deletes.
            var dir = Path.Combine(Path.GetTempPath(), "dci-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs the installer program under Mono with standard input closed; returns exit code and log.</summary>
        public static (int Exit, string Log) Run(string dmg, params string[] args)
        {
            // The executable path and each argument are wrapped in single quotes and joined with
            // spaces.
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Connect.Installer.exe") }.Concat(args).Select(a => "'" + a + "'")))
                { UseShellExecute = false, RedirectStandardError = true, RedirectStandardInput = true };
            // An empty DALROTIA_DMG is passed when no package name is given.
            start.EnvironmentVariables["DALROTIA_DMG"] = dmg ?? string.Empty;
            using (var process = Process.Start(start))
            {
                // Input is closed at once, so the program reads end of input if it asks for any.
                process.StandardInput.Close();
                // Standard error is the log; reading it before the wait keeps a full pipe from
                // stalling the program.
                var log = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, log);
            }
        }

        public static T Wait<T>(Func<T> value, int seconds = 30) where T : class
        {
            // Polls every 50 ms until the value is non-null or time runs out. It returns null on
            // time-out, which is why callers use ?. on the result.
            var until = DateTime.Now.AddSeconds(seconds);
            T result;
            while ((result = value()) == null && DateTime.Now < until) Thread.Sleep(50);
            return result;
        }
    }

    /// <summary>A small HTTP server on 127.0.0.1 answering from a handler (method, path+query, body).</summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly List<string> Requests = new List<string>();

        public LocalServer(Func<string, string, string, (int Status, string Body)> handler)
        {
            // Binding port 0 lets the system pick a free port, which is released again and given
            // to the HTTP listener. The URL ends with a slash, so callers append paths directly.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener, and that ends the
                    // thread.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // The path is unescaped, so the records and the handler see brackets and
                    // equals signs as they were written.
                    var path = Uri.UnescapeDataString(context.Request.RawUrl);
                    // Each request is recorded as method, path, Authorization header and body,
                    // separated by spaces; a missing header leaves an empty field.
                    lock (Requests) Requests.Add($"{context.Request.HttpMethod} {path} {context.Request.Headers["Authorization"]} {body}");
                    var (status, answer) = handler(context.Request.HttpMethod, path, body);
                    // A null answer gives an empty body.
                    var bytes = Encoding.UTF8.GetBytes(answer ?? string.Empty);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public string Url { get; }

        public void Dispose() => listener.Close();
    }

    internal class FakeApp : IAppInfo
    {
        public FakeApp(AppPrototype prototype, string downloadUri) { Prototype = prototype; DownloadUri = new Uri(downloadUri); }
        public AppPrototype Prototype { get; }
        public Uri DownloadUri { get; }
        public Uri BetaDownloadUri => DownloadUri;
        public string BundleId => "com.example." + Prototype;
        public string DisplayName => Prototype.ToString();
        public string GenericDisplayName => DisplayName;
        public string Marketingtext => string.Empty;
        public Uri IconGrey => null;
        public LicenseType LicenseType => LicenseType.Free;
        /// <summary>
        /// Never installed but always installable, so deployment goes ahead for every fake app.
        /// </summary>
        public bool IsInstalled() => false;
        public bool CanBeInstalled() => true;
        public Version GetVersion() => null;
    }

    /// <summary>Rights are granted; an elevated install run is played by sending the installer's messages.</summary>
    internal class FakeAuthorization : IAuthorizationContext
    {
        public readonly List<string> Started = new List<string>();
        public bool IsElevated => true;
        public void RequestElevatedRights() { }

        public void StartElevatedProcess(string path, string[] arguments)
        {
            // The arguments are recorded joined by spaces; tests search this text for -install=.
            Started.Add(string.Join(" ", arguments));
            var channel = CommandLineParser.ParseChannel(arguments);
            // Runs without an install path, such as copies, get no messages at all.
            if (CommandLineParser.ParseInstallPath(arguments) == null) return;
            var sender = new AppInstallerMessageSender(channel);
            sender.Send(AppInstallerMessageType.ProcessStart, string.Empty);
            // Reports installer progress at 50 percent, then exit code 0.
            sender.Send(AppInstallerMessageType.InstallerOutput, "installer:%50.0");
            sender.Send(AppInstallerMessageType.ProcessExited, "0");
        }
    }

    internal class ValidSignature : IPackageSignatureChecker
    {
        /// <summary>
        /// Every package passes the check.
        /// </summary>
        public PackageSignatureCheckResult IsDalrotiaSignedPackage(string file) => new PackageSignatureCheckResult { IsValid = true };
    }

    /// <summary>Copies into a folder that stands for the file system root.</summary>
    internal class FolderCopyClient : IElevatedCopyClient
    {
        private readonly string root;
        public FolderCopyClient(string root) { this.root = root; }
        public TimeSpan Timeout { get; set; }

        public void Copy(string sourcePath, string destinationPath)
        {
            // destinationPath is appended as text, so an absolute path lands inside root; missing
            // folders are created and existing files are overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(root + destinationPath));
            File.Copy(sourcePath, root + destinationPath, true);
        }
    }

    /// <summary>Chrome and Firefox are installed; no extension is sideloaded yet.</summary>
    internal class Browsers : IInstallStateProvider, ISideloadedStateProvider
    {
        public bool IsInstalled(string bundleId) => true;
        public string GetPath(string bundleId) => null;
        public bool IsSideloadedForChrome(string chromeExtensionId) => false;
        public bool IsSideloadedForFirefox(string firefoxExtensionId) => false;
    }

    internal class RecordingWriter : IElevatedAccountInfoWriter
    {
        public AccountInfoModel Written;
        public System.Threading.Tasks.Task WriteAsync(AccountInfoModel accountInfoModel)
        {
            // Written stays null unless WriteAsync is called; the returned task is already
            // complete.
            Written = accountInfoModel;
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
