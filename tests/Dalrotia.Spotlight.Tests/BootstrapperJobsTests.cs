using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageDetectors;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Detection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.ReportingTool;
using Dalrotia.Spotlight.Bootstrapper.ReportingTool.DataCollection;
using Dalrotia.Spotlight.Bootstrapper.ReportingTool.Sentry;
using Dalrotia.Spotlight.Bootstrapper.ReportingTool.Tracking;
using DryIoc;
using DryIoc.MefAttributedModel;
using SharpRaven;
using Xunit;

namespace Dalrotia.Spotlight.Tests
{
    public partial class BootstrapperJobsTests
    {
        // The container as DiContainer.Initialize fills it, with the process's command line given through IEnvironment.
        private static IContainer Start(params string[] args)
        {
            var container = new Container().WithMefAttributedModel();
            container.RegisterExports(new[] { "ProductLabel.Common", "ProductLabel", "Dalrotia.Spotlight.Bootstrapper", "Dalrotia.Spotlight.Bootstrapper.Engine",
                "Dalrotia.Spotlight.Bootstrapper.Core", "Dalrotia.Spotlight.Bootstrapper.Logging" }.Select(Assembly.Load));
            container.RegisterInstance<IEnvironment>(new CommandLine(new[] { "Dalrotia.Spotlight.Bootstrapper.exe" }.Concat(args).ToArray()));
            Bootstrapper.Translation.LanguageProvider.Container = container; // as Program.Run does
            return container;
        }

        [Fact]
        public void CommandLineBecomesOptionsAndSilentInstallNeedsTheEula()
        {
            // The EULA gate is on the default action (the wizard's); other actions pass it.
            var container = Start("Action=Default", "Silent=true", "Environment=Acc",
                "ConfigurationOverride=<packages><package id=\"spotlight\" commandLine=\"/VERYSILENT\"><url>http://127.0.0.1/s.exe</url></package></packages>");
            var options = container.Resolve<IProgramOptions>();
            Assert.True(options.Silent && !options.IsParsingError);
            Assert.Equal(BackendEnvironment.Acc, options.Environment);
            Assert.True(options.ConfigurationOverride.TryGetPackageInfoOverride("spotlight", out var package));
            Assert.Equal("/VERYSILENT", package.CommandLineParameters);
            Assert.Equal(ExitCode.Failure, container.Resolve<IActionValidator>().VerifyAction());

            // Past the EULA the validator asks whether the bundle is already there (the Windows uninstall keys: a fake here).
            var accepted = Start("Action=Default", "Silent=true", "AcceptEula=true");
            accepted.RegisterInstance<IDeploymentDetector>(new Deployed(true));
            Assert.Equal(ExitCode.AlreadyInstalled, accepted.Resolve<IActionValidator>().VerifyAction());
            Assert.Equal(ExitCode.Failure, Start("Silent=true", "Action=Nonsense").Resolve<IActionValidator>().VerifyAction());
        }

        [Fact]
        public void SetupFileNameGivesLanguageBundleTokenAndDownloadSource()
        {
            var info = Start("Silent=true", "OriginalFileName=setup_en_aps10_123-456-s1-2_tok_beta-exp7-grpa.exe").Resolve<ISetupFileNameInfoProvider>().SetupFileNameInfo;
            Assert.Equal(new[] { "en", "aps10", "tok", "beta", "exp7", "grpa" },
                new[] { info.Language, info.BundleId, info.Token, info.DownloadSource.Source, info.DownloadSource.Experiment.Id, info.DownloadSource.Experiment.Group });
            Assert.Equal("123.456", TrackingIdInfo.Create(info.TrackingId).Match(t => t.ClientId, () => null));
        }

        [Fact]
        public void PackageListIsBuiltForProdAndAccByTheNewestCreators()
        {
            ApplicationPackageInfo Spotlight(string environment) => (ApplicationPackageInfo)Start("Silent=true", "Environment=" + environment)
                .Resolve<IDeploymentInfoCreator>().CreateUnfiltered().PackageInfos.Single(p => p.PackageId == "spotlight");
            var prod = Spotlight("Prod");
            var acc = Spotlight("Acc");
            Assert.Equal("https://package.vendor.example/download/spotlight-windows/dalrotia_spotlight_setup.exe", prod.DownloadInfo.DownloadUris.Single().ToString());
            Assert.NotEqual("package.vendor.example", acc.DownloadInfo.DownloadUris.Single().Host);
            Assert.EndsWith("/ENVIRONMENT=ACC", acc.InstallInfo.Arguments);
            Assert.DoesNotContain("/ENVIRONMENT", prod.InstallInfo.Arguments);

            // The plain bundle installs the antivirus by default; the filters drop the SDK (its precondition fails here) and the browser offer nobody accepted.
            Assert.Equal(new[] { "antivirus", "passwordmanager.chrome", "safeshopping.chrome", "connect", "dotnet", "passwordmanager.edge", "safeshopping.edge",
                "fallbackupdater", "homeguard", "optimizer-host", "vpn", "updater", "speedup", "spotlight", "webview2" },
                Start("Silent=true").Resolve<IDeploymentInfoCreator>().CreateDeploymentInfo().PackageInfos.Select(p => p.PackageId));
        }

        [Fact]
        public void AntivirusOfferAcceptedInABundleWithoutItAllowsTheAntivirus()
        {
            // The offer page stores the choice (Mono's registry here); the antivirus and SDK package filters ask IsAllowed.
            var decision = Start("Silent=true", "OriginalFileName=setup_en_trvpn_123-456-s1-2_tok_beta-exp7-grpa.exe").Resolve<IAntivirusInstallDecision>();
            try
            {
                Assert.True(decision.IsRequired);
                decision.Set(AntivirusInstallBehavior.Install);
                Assert.True(decision.IsAllowed);
                decision.Set(AntivirusInstallBehavior.Skip);
                Assert.False(decision.IsAllowed);
            }
            finally
            {
                Start().Resolve<IBootstrapperRegistry>().Delete("InstallAntivirus");
            }
        }

        [Fact]
        public void OfflineSilentInstallOfABundledPackageIsRefusedWhenItsSignatureCannotBeVerified()
        {
            // The engine takes "{id}_installer.exe" beside itself when settings.json there disables downloads.
            var engineFolder = Path.GetDirectoryName(typeof(IInstallationEngine).Assembly.Location);
            var target = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var installer = Path.Combine(engineFolder, "vpn_installer.exe");
            var settings = Path.Combine(engineFolder, "settings.json");
            File.WriteAllText(installer, $"#!/bin/sh\necho installed > '{target}/vpn.txt'\n");
            File.WriteAllText(settings, "{\"is_download_disabled\":true}");
            try
            {
                var container = Start("Action=Install", "Silent=true", "AcceptEula=true");
                container.RegisterInstance<IVerificationInfoFactory>(new NoPreInstallChecks()); // the country check asks the backend
                var engine = container.Resolve<IInstallationEngine>();
                var finished = new TaskCompletionSource<EngineOperationFinishedEventArgs>();
                engine.Finished += (s, e) => finished.TrySetResult(e);
                engine.Deploy(container.Resolve<IDeploymentInfoCreator>().CreateForPackageIds(new[] { "vpn" }).PackageInfos);

                // No WinVerifyTrust here: the package is not verified, so it is refused and never runs.
                Assert.True(finished.Task.Wait(TimeSpan.FromMinutes(1)));
                Assert.Equal(EngineOperationResult.VerificationFailed, finished.Task.Result.EngineOperationResult);
                Assert.Equal(VerificationResult.InvalidSignature, finished.Task.Result.VerificationResult);
                Assert.Equal("vpn", finished.Task.Result.FailedComponentId);
                Assert.False(File.Exists(Path.Combine(target, "vpn.txt")));
            }
            finally
            {
                File.Delete(installer);
                File.Delete(settings);
                Directory.Delete(target, true);
            }
        }

        [Fact]
        public void PackageStoreInstallsMissingAndReinstallablePackagesOnly()
        {
            ApplicationPackageInfo App(string id, DeployAction whenInstalled) => new ApplicationPackageInfo { PackageId = id, WhenInstalled = whenInstalled, InstallInfo = new InstallInfo() };
            var kept = App("kept", DeployAction.Skip);
            var again = App("again", DeployAction.Reinstall);
            var missing = App("missing", DeployAction.Skip);
            var store = new StatefulPackageStore(new[]
            {
                new StatefulPackage(kept, PackageState.Installed("uninstall.exe")), new StatefulPackage(again, PackageState.Installed()),
                new StatefulPackage(missing, PackageState.NotInstalled())
            });
            Assert.Equal(new[] { "missing", "again" }, store.ApplicationsToInstall.Select(p => p.PackageId));
            Assert.Equal(new[] { "kept", "again" }, store.AllInstalled.Select(p => p.PackageId));
            Assert.Empty(store.UninstallableApplications); // no UninstallInfo
        }

        [Fact]
        public void GuardRefusesAFinishedDownloadWithoutItsDownloadInfo()
        {
            var error = Assert.Throws<ArgumentNullException>(() =>
                new FinishedEventArgs(null, FinishedDownloadState.Success, null, new FileInfo("x.exe"), null, TimeSpan.Zero, 0, 0));
            Assert.Equal("downloadInfo", error.ParamName);
        }

        [Fact]
        public void PresetupEventsAreParsedAndBadOnesSkipped()
        {
            var parse = typeof(Program).GetMethod("ParsePresetupEvent", BindingFlags.NonPublic | BindingFlags.Static);
            var parsed = (PresetupEvent)parse.Invoke(null, new object[] { "Setup Started@0:ok=true;n=1;s=x;bad" });
            Assert.Equal("Setup Started", parsed.Name);
            Assert.Equal(new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc), parsed.Time);
            Assert.Equal(new object[] { true, 1, "x" }, new[] { "ok", "n", "s" }.Select(k => parsed.Properties[k]));
            Assert.Null(parse.Invoke(null, new object[] { "no-time:k=v" }));
        }

        [Fact]
        public void InstallerLogsGoToSentryScrubbed()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(folder, "setup_1.log"), "Error in C:\\Users\\alice\\AppData\\x.dll, mail alice@example.org");
            var port = new Random().Next(20000, 40000);
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var received = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    context.Response.Close();
                    return body;
                });

                var fileSystem = new FileSystemUtils(new FakeLogger<FileSystemUtils>());
                var registry = new RegistryFactory(new Registry(new FakeLogger<Registry>())).CreateCommonDalrotiaRegistry();
                var logs = new SentryLogFileContentProvider(new LogFileInfoProvider(fileSystem), fileSystem).GetContent(folder, new[] { "setup_*.log" });
                new SentryErrorSink(new LogSanitizer(), new RavenClient($"http://key@127.0.0.1:{port}/8") { LogScrubber = new SentryDataScrubber() },
                    new TrackingOptions(registry)).SendEvent(1603, "antivirus", logs);

                var sent = received.Result;
                Assert.Contains("Error 1603 during installation of antivirus", sent);
                Assert.Contains("C:\\\\Users\\\\<user>\\\\AppData", sent);
                Assert.DoesNotContain("alice", sent);
                Assert.DoesNotContain("server_name", sent);
            }
            Directory.Delete(folder, true);
        }

        private sealed class NoPreInstallChecks : IVerificationInfoFactory
        {
            public List<IVerificationInfo> Create() => new List<IVerificationInfo>();
        }

        private sealed class Deployed : IDeploymentDetector
        {
            private readonly bool _deployed;
            public Deployed(bool deployed) { _deployed = deployed; }
            public bool IsAlreadyDeployed() => _deployed;
            public void StoreInstallationResult(bool isSuccessful) { }
        }

        private sealed class CommandLine : IEnvironment
        {
            private readonly string[] _args;
            public CommandLine(string[] args) { _args = args; }
            public bool Is64BitOperatingSystem => true;
            public bool IsArm64OperatingSystem => false;
            public OperatingSystem OSVersion => new OperatingSystem(PlatformID.Win32NT, new Version(10, 0));
            public string SystemDirectory => Path.GetTempPath();
            public string ProgramFilesPath => Path.GetTempPath();
            public string OsArchitectureDependentProgramFilesPath => Path.GetTempPath();
            public string NewLine => "\n";
            public string GetFolderPath(Environment.SpecialFolder specialFolder) => Path.GetTempPath();
            public string GetEnvironmentVariable(string variable) => Path.GetTempPath();
            public string[] GetCommandLineArgs() => _args;
            public string ExpandEnvironmentVariables(string name) => name;
        }
    }
}
