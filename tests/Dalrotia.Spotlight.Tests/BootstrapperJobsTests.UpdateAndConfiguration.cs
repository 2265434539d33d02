/*
 * Covers two bootstrapper paths with collaborators chosen by the test. One is a silent update
 * whose repair engine throws, which must end with a failure exit code instead of hanging. The
 * other is the endpoint protection SDK's configuration file, generated from fixed Windows folders
 * and read back through the same JSON serializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Dalrotia.Spotlight.Bootstrapper;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageProviders;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using DryIoc;
using Xunit;

namespace Dalrotia.Spotlight.Tests
{
    public partial class BootstrapperJobsTests
    {
        // Silent Update (also the fallback updater's run): when the repair engine fails to start, the action still ends.
        [Fact]
        public void SilentUpdateEndsWhenTheRepairEngineFails()
        {
            // Silent update whose update sources are replaced: one outdated package, and a repair
            // engine whose Repair throws.
            var container = Start("Action=Update", "Silent=true");
            container.RegisterInstance<IUpdatePackagesProvider>(new Outdated());
            container.RegisterInstance<IRepairEngine>(new FailingRepair());

            // Runs on a worker task, so a hang shows up as a failed Wait after one minute rather
            // than a blocked test run.
            var run = Task.Run(() => Program.Run(container));

            Assert.True(run.Wait(TimeSpan.FromMinutes(1)));
            // FailingRepair never raises Finished, so the Failure exit code has to come from
            // handling the thrown exception.
            Assert.Equal(ExitCode.Failure, run.Result);
        }

        // The endpoint protection SDK's configuration keeps the Windows paths as they are.
        [Fact]
        public void EndpointProtectionConfigurationHoldsPlainWindowsPaths()
        {
            var container = Start();
            // Built directly with WindowsFolders, so the file holds the same fixed C: paths on any
            // machine.
            var config = new EndpointProtectionSdkConfigFile(container.Resolve<IFileSystemUtils>(), new WindowsFolders(), container.Resolve<IJsonSerializer>());
            try
            {
                config.Generate();

                // Reads the file back with the same serializer into EpConfig, which declares only
                // the two members checked here.
                var data = container.Resolve<IJsonSerializer>().DeserializeObject<EpConfig>(File.ReadAllText(config.GetPath()));
                Assert.StartsWith(@"C:\ProgramData", data.QuarantineSourcePath);
                Assert.StartsWith(@"C:\Program Files", data.TrustedProcesses[0]);
                // After JSON decoding a path holds single backslashes, so a doubled one would mean
                // an extra separator or escaping applied twice.
                Assert.DoesNotContain(@"\\", data.QuarantineSourcePath + data.TrustedProcesses[0]);
            }
            finally
            {
                // Removes the generated file even when an assertion fails.
                File.Delete(config.GetPath());
            }
        }

        [DataContract]
        public class EpConfig
        {
            [DataMember] public string QuarantineSourcePath { get; set; }
            [DataMember] public List<string> TrustedProcesses { get; set; }
        }

        private sealed class Outdated : IUpdatePackagesProvider
        {
            /// <summary>
            /// One outdated package with download size 1, so the update has something to repair.
            /// </summary>
            public ICollection<PackageInfo> GetOutdatedPackages() => new List<PackageInfo>
            {
                new ApplicationPackageInfo { PackageId = "spotlight", DownloadInfo = new DownloadInfo(new Uri("http://localhost/spotlight.exe"), 1) }
            };

            public ICollection<PackageInfo> GetPackagesToUninstall() => new List<PackageInfo>();
        }

        private sealed class FailingRepair : IRepairEngine
        {
            public event EventHandler<OverallProgressChangedEventArgs> OverallProgressChanged { add { } remove { } }
            public event EventHandler<EngineOperationFinishedEventArgs> Finished { add { } remove { } }
            public int Progress => 0;
            /// <summary>
            /// Throws at once, so the update flow has to deal with the exception itself.
            /// </summary>
            public void Repair(IEnumerable<PackageInfo> packageInfos) => throw new InvalidOperationException("registry unreadable");
        }

        private sealed class WindowsFolders : IEnvironment
        {
            public bool Is64BitOperatingSystem => true;
            public bool IsArm64OperatingSystem => false;
            public OperatingSystem OSVersion => new OperatingSystem(PlatformID.Win32NT, new Version(10, 0));
            public string SystemDirectory => @"C:\Windows\system32";
            public string ProgramFilesPath => @"C:\Program Files";
            public string OsArchitectureDependentProgramFilesPath => @"C:\Program Files";
            public string NewLine => "\r\n";
            /// <summary>
            /// Every special folder maps to this one path, which is why QuarantineSourcePath starts
            /// with it.
            /// </summary>
            public string GetFolderPath(Environment.SpecialFolder specialFolder) => @"C:\ProgramData";
            public string GetEnvironmentVariable(string variable) => null;
            public string[] GetCommandLineArgs() => new[] { "Dalrotia.Spotlight.Bootstrapper.exe" };
            public string ExpandEnvironmentVariables(string name) => name;
        }
    }
}
