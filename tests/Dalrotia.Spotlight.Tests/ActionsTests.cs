using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.Spotlight.Bootstrapper;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.Avirast.PackageInfoCreators;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using DryIoc;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;
using Xunit;

namespace Dalrotia.Spotlight.Tests
{
    // The silent actions as Program.Run runs them (one class with the other bootstrapper jobs: they share settings.json beside the engine).
    public partial class BootstrapperJobsTests
    {
        private const string UninstallKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        // A package installer at a file URL, given to the bootstrapper as its configuration override.
        private static string Override(string packageId, out string folder)
        {
            folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(folder, packageId + ".exe"), "#!/bin/sh\ntouch \"$0.ran\"\n");
            return $"ConfigurationOverride=<packages><package id=\"{packageId}\"><url>{new Uri(Path.Combine(folder, packageId + ".exe"))}</url></package></packages>";
        }

        [Fact]
        public void SilentInstallPassesTheCountryCheckAndDownloadsFromTheBackendReplacement()
        {
            var settings = Path.Combine(Path.GetDirectoryName(typeof(Bootstrapper.Engine.IInstallationEngine).Assembly.Location), "settings.json");
            var packages = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(packages, "dotnet.exe"), "#!/bin/sh\n");
            var port = new Random().Next(20000, 40000);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            var backend = new SpotlightBackend.Backend(packages, "DE", new[] { "KP" });
            new Thread(() => { try { while (true) backend.Serve(listener.GetContext()); } catch (HttpListenerException) { } }) { IsBackground = true }.Start();
            File.WriteAllText(settings, $"{{\"backend_url\":\"http://localhost:{port}/\"}}");
            try
            {
                // Without the backend the country check retries for minutes and ends in NoInternetConnection.
                var exit = Program.Run(Start("Action=Install", "Silent=true", "AcceptEula=true",
                    $"ConfigurationOverride=<packages><package id=\"dotnet\"><url>http://localhost:{port}/download/dotnet.exe</url></package></packages>"));
                Assert.Equal(ExitCode.SignatureVerificationFailed, exit);
            }
            finally
            {
                listener.Close();
                File.Delete(settings);
                Directory.Delete(packages, true);
            }
        }

        [Fact]
        public void RepairAndUpdateRunThroughTheRepairEngine()
        {
            Assert.Equal(ExitCode.Success, Program.Run(Start("Action=Update", "Silent=true"))); // nothing installed, nothing outdated

            // Repair reinstalls what is missing: the first package is downloaded and refused at its signature check.
            var exit = Program.Run(Start("Action=Repair", "Silent=true", Override("dotnet", out var folder)));
            Assert.Equal(ExitCode.SignatureVerificationFailed, exit);
            Assert.False(File.Exists(Path.Combine(folder, "dotnet.exe.ran")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RegisterUninstallerWritesTheGlobalUninstallerAndHidesTheBundlesOwnEntries()
        {
            // Spotlight's own uninstall entry, as its setup writes it (Mono's registry here, through the bootstrapper's registry class).
            var container = Start("Action=RegisterUninstaller", "Silent=true");
            var registry = container.Resolve<IRegistry>();
            var spotlight = "SpotlightTest" + Guid.NewGuid().ToString("N");
            registry.Write(UninstallKey + spotlight, "InstallLocation", @"C:\Program Files\Dalrotia\Security\");
            registry.Write(UninstallKey + spotlight, "UninstallString", @"C:\Program Files\Dalrotia\Security\unins000.exe");
            try
            {
                Assert.Equal(ExitCode.Success, Program.Run(container));
                Assert.Equal("Dalrotia Security", registry.Read(UninstallKey + "DalrotiaSecurityUninstaller", "DisplayName", null));
                Assert.Contains("Action=Uninstall", registry.Read(UninstallKey + "DalrotiaSecurityUninstaller", "UninstallString", null));
                Assert.Equal(1, registry.Read(UninstallKey + spotlight, "SystemComponent", 0));
            }
            finally
            {
                registry.DeleteKey(UninstallKey, spotlight);
                registry.DeleteKey(UninstallKey, "DalrotiaSecurityUninstaller");
            }
        }

        [Fact]
        public void PerformMigrationPreparesTheLegacyProductsThenDeploysTheirPackages()
        {
            // The standalone updater's migration runs while its feature is off: it removes the updater's service, then the
            // engine deploys the bundle, whose first package is refused at its signature check here.
            var container = Start("Action=PerformMigration", "Silent=true", Override("dotnet", out var folder));
            var services = new Services();
            container.RegisterInstance<IWindowsServiceUtils>(services);
            try
            {
                Assert.Equal(ExitCode.SignatureVerificationFailed, Program.Run(container));
                Assert.Contains("DalrotiaUpdaterService", services.Deleted);
            }
            finally
            {
                container.Resolve<IFeature>().Clear("IntegratedOpswatSdk");
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FallbackUpdaterAndAvirastActionsReachTheirServices()
        {
            // Action= gives PerformAvirastMigration and CleanupAvirastMigration; their services name them otherwise.
            Assert.Equal(ExitCode.Failure, Program.Run(Start("Action=PerformAvirastMigration", "Silent=true"))); // its installer is on the vendor's package host, not here
            var cleanup = Start("Action=CleanupAvirastMigration", "Silent=true");
            var services = new Services();
            cleanup.RegisterInstance<IWindowsServiceUtils>(services);
            Assert.Equal(ExitCode.Success, Program.Run(cleanup));
            Assert.Contains("DalrotiaMigrationCleanup", services.Deleted);

            // No presetup process to copy: registration does nothing; removal is best effort.
            Assert.Equal(ExitCode.Failure, Program.Run(Start("Action=RegisterFallbackUpdater", "Silent=true")));
            Assert.Equal(ExitCode.Success, Program.Run(Start("Action=RemoveFallbackUpdater", "Silent=true")));
        }

        [Fact]
        public void AvirastInstallerIsDownloadedFromThePackageHostOfTheEnvironment()
        {
            foreach (var environment in new[] { BackendEnvironment.Prod, BackendEnvironment.Acc })
            {
                var avirast = (ApplicationPackageInfo)Start("Action=PerformAvirastMigration", "Silent=true", "Environment=" + environment)
                    .Resolve<IAvirastMigrationPackagesProvider>().GetPackagesToInstallAvirast().Single();
                Assert.Equal(DalrotiaHostedPackageSettings.GetPackageDomain(environment), avirast.DownloadInfo.DownloadUris.Single().Host);
            }
        }

        [Fact]
        public void SettingsMigrationToolIsSkippedOnceItHasRun()
        {
            var tools = Start("Action=PerformAvirastMigration", "Silent=true").Resolve<IAvirastMigrationPackagesProvider>();
            var settings = (ApplicationPackageInfo)tools.GetMigrationTools().Single(p => ((ApplicationPackageInfo)p).InstallInfo.Arguments.StartsWith("MigrateSettings"));
            settings.InstallInfo.PostInstallAction(new OperationResult(OperationOutcome.Success, false, 0)); // stores its exit code
            try
            {
                Assert.DoesNotContain(settings.PackageId, tools.GetMigrationTools().Select(p => p.PackageId));
            }
            finally
            {
                Start().Resolve<IBootstrapperRegistry>().Delete(settings.PackageId);
            }
        }

        // The Windows service control manager (the host).
        private sealed class Services : IWindowsServiceUtils
        {
            public readonly List<string> Deleted = new List<string>();
            public bool EnsureStarted(string serviceName, TimeSpan timeout) => false;
            public bool EnsureStopped(string serviceName, TimeSpan timeout) => true;
            public bool TryGetStatus(string serviceName, out ServiceControllerStatus status) { status = ServiceControllerStatus.Stopped; return false; }
            public void Delete(string serviceName) => Deleted.Add(serviceName);
            public bool Exists(string serviceName) => false;
            public bool Install(string servicePath, string serviceParameters, string serviceName, string serviceDisplayName, ServiceStartMode mode) => false;
            public void SetFailureActions(string serviceName, string command, params WindowsServiceUtils.ScAction[] actions) { }
            public void SetServiceToStartAutomatically(string serviceName) { }
            public void SetServiceToStartDelayed(string serviceName) { }
            public void Disable(string serviceName) { }
        }
    }
}
