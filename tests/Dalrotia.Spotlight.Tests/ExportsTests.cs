using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces;
using DryIoc;
using DryIoc.MefAttributedModel;
using Xunit;

namespace Dalrotia.Spotlight.Tests
{
    // A log file is named by its second and opened exclusively, so no other test may open one in the same second.
    [CollectionDefinition("log files", DisableParallelization = true)] public class LogFilesCollection { }

    [Collection("log files")]
    public class ExportsTests
    {
        // The container set up as DiContainer.Initialize does it, over the built Spotlight assemblies.
        private static IContainer CreateContainer()
        {
            var container = new Container().WithMefAttributedModel();
            container.RegisterExports(new[]
            {
                typeof(IProduct).Assembly, typeof(Bootstrapper.ProductLabel.Dalrotia.Product).Assembly,
                typeof(DownloaderFactory).Assembly, typeof(ILogger).Assembly
            });
            return container;
        }

        [Fact]
        public void ExportedClassesResolveWithTheirReuse()
        {
            var container = CreateContainer();
            container.RegisterInstance<IProcessFactory>(new NoProcesses());

            // [ExportEx] without a reuse attribute is a singleton; its ILogger<T> comes from the open generic export.
            var fileSystem = container.Resolve<IFileSystemUtils>();
            Assert.IsType<FileSystemUtils>(fileSystem);
            Assert.Same(fileSystem, container.Resolve<IFileSystemUtils>());
            Assert.Equal("Security", container.Resolve<IProduct>().ProductName);

            // The attempt count is the exported constant, imported by its key.
            Assert.Equal(60, ((FileDownloader.FileDownloader)container.Resolve<IDownloaderFactory>().Create()).MaxAttempts);

            // [Reuse(ReuseType.Transient)] with [Export(typeof(...), "Exe")]: keyed, a new one each time.
            var exe = container.Resolve<IInstallationProcessFactory>("Exe");
            Assert.IsType<ExecutableInstallationProcessFactory>(exe);
            Assert.NotSame(exe, container.Resolve<IInstallationProcessFactory>("Exe"));
            Assert.Throws<ContainerException>(() => container.Resolve<IInstallationProcessFactory>());
        }

        [Fact]
        public void InnoSetupLogErrorsAreFoundAndTheUserNameIsMasked()
        {
            var log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            File.WriteAllLines(log, new[]
            {
                "2024-01-01 10:00:00.000   Log opened.",
                "2024-01-01 10:00:01.000   Exception message:",
                "2024-01-01 10:00:02.000   Error creating file C:\\Users\\alice\\AppData\\x.dll",
                "                          Access is denied.",
                "2024-01-01 10:00:03.000   Setup was not completed."
            });
            try
            {
                var strategy = CreateContainer().Resolve<IFileSystemUtils>() is var fs
                    ? new InnoSetupLogErrorDetectionStrategy(fs, new UserEnvironment("alice")) : null;
                Assert.Equal(new[] { "Error creating file C:\\Users\\<user>\\AppData\\x.dll", "Access is denied." }, strategy.ExtractFrom(log));
                Assert.Empty(strategy.ExtractFrom(log + ".missing"));
                Assert.Equal("Log file is not found", strategy.LastErrorInfo);
            }
            finally
            {
                File.Delete(log);
            }
        }

        [Fact]
        public void ContainerLoggerAndFactoryLoggerFirstUsedInOneSecondBothReachALogFile()
        {
            // A fresh domain, as a fresh process: both loggers open their files on first use.
            var domain = AppDomain.CreateDomain("logging", null, AppDomain.CurrentDomain.SetupInformation);
            var marker = Guid.NewGuid().ToString("N");
            domain.SetData("marker", marker);
            domain.DoCallBack(WriteWithBothLoggers);
            AppDomain.Unload(domain);
            var lines = Directory.GetFiles(Path.GetTempPath(), "Dalrotia_Spotlight_Bootstrapper_*.log")
                .SelectMany(f => { using (var r = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))) return r.ReadToEnd().Split('\n'); })
                .Where(l => l.Contains(marker)).ToList();
            Assert.Contains(lines, l => l.Contains("container " + marker));
            Assert.Contains(lines, l => l.Contains("factory " + marker));
        }

        private static void WriteWithBothLoggers()
        {
            var marker = (string)AppDomain.CurrentDomain.GetData("marker");
            var second = DateTime.Now.Second;
            while (DateTime.Now.Second == second) System.Threading.Thread.Sleep(10);
            var logger = CreateContainer().Resolve<ILogger<ExportsTests>>();
            while (DateTime.Now.Millisecond > 500) System.Threading.Thread.Sleep(10);
            logger.Info("container " + marker);
            LoggerFactory.GetLogger<ExportsTests>().Info("factory " + marker);
        }

        private sealed class NoProcesses : IProcessFactory
        {
            public IProcess Create(string path, string arguments = null, bool useShellExecute = false) => throw new NotSupportedException();
            public IProcess Create(string path, string arguments, Dictionary<string, string> environmentVariables) => throw new NotSupportedException();
            public IProcess CreateStarted(string path, string arguments = null, bool useShellExecute = false) => throw new NotSupportedException();
            public IProcess CreateUnElevatedStarted(string path, string arguments = null) => throw new NotSupportedException();
            public IEnumerable<IProcess> GetByName(string name) => throw new NotSupportedException();
            public IProcess GetCurrent() => throw new NotSupportedException();
            public IEnumerable<IProcess> GetByExecutableFilePath(string path) => throw new NotSupportedException();
        }

        private sealed class UserEnvironment : IEnvironment
        {
            private readonly string _user;
            public UserEnvironment(string user) { _user = user; }
            public bool Is64BitOperatingSystem => true;
            public bool IsArm64OperatingSystem => false;
            public OperatingSystem OSVersion => Environment.OSVersion;
            public string SystemDirectory => Path.GetTempPath();
            public string ProgramFilesPath => Path.GetTempPath();
            public string OsArchitectureDependentProgramFilesPath => Path.GetTempPath();
            public string NewLine => "\n";
            public string GetFolderPath(Environment.SpecialFolder specialFolder) => Path.GetTempPath();
            public string GetEnvironmentVariable(string variable) => variable == "USERNAME" ? _user : null;
            public string[] GetCommandLineArgs() => new string[0];
            public string ExpandEnvironmentVariables(string name) => name;
        }
    }
}
