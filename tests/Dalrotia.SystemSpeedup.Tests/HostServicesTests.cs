using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;
using HostModule = Dalrotia.SystemSpeedup.Core.Host.Services.Module;

namespace Dalrotia.SystemSpeedup.Tests
{
    /// <summary>The host services (095) as the host program (120) joins them: the host Module resolved from Unity.</summary>
    public class HostServicesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ssh-" + Guid.NewGuid().ToString("N"));
        private readonly UnityContainer _container = new UnityContainer();

        public HostServicesTests()
        {
            Directory.CreateDirectory(_dir);
            // The database module first (the host's RegisterDatabase then keeps it), its file in the temp folder.
            _container.RegisterType<IModule, Module>(typeof(Module).FullName, new ContainerControlledLifetimeManager());
            var db = (Module)_container.Resolve<IModule>(typeof(Module).FullName);
            db.DatabaseName = Path.Combine(_dir, "brain.sqlite");
            db.Initialize();
            _container.Resolve<HostModule>().Initialize();
        }

        public void Dispose()
        {
            _container.Resolve<IDatabaseService>().Dispose();
            _container.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        [Fact] // settings and statistics: values set through the settings service come back; repair totals come from brain.sqlite
        public void Settings_and_statistics_round_trip_through_the_host_module()
        {
            var settings = _container.Resolve<ISettingsServiceHost>();
            settings.Init(); // as the host program does first
            var key = "Test" + Guid.NewGuid().ToString("N");
            Assert.Equal(EResponse.Success, settings.SetValue(new SettingsSetArgs { Section = "Scanner", Key = key, Value = "42" }).Response);
            Assert.Equal("42", settings.GetValue(new SettingsGetArgs { Section = "Scanner", Key = key, Default = "0" }).Value);
            Assert.Equal("7", settings.GetValue(new SettingsGetArgs { Section = "Scanner", Key = key + "x", Default = "7" }).Value);
            Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Speedup\Scanner", true)?.DeleteValue(key, false);

            var db = _container.Resolve<IDatabaseService>();
            DbAccessHelper.IncrementLongValue(db, "CleanerStatistics", "TotalRepairRepairedSize", 1000);
            DbAccessHelper.IncrementLongValue(db, "CleanerStatistics", "TotalRepairIssuesSolved", 3);
            var total = _container.Resolve<IStatisticsServiceHost>().GetTotal();
            Assert.Equal(1000, total.TotalCleanerRepairedSize);
            Assert.Equal(3, total.TotalCleanerIssuesSolved);
        }

        [Fact] // file shredder service: overwrites and deletes the files it is given, then reports what it deleted
        public void File_shredder_service_shreds_a_temp_file()
        {
            var file = Path.Combine(_dir, "secret.txt");
            File.WriteAllText(file, "secret data");
            var shredder = _container.Resolve<IFileShredderServiceHost>();

            var started = shredder.Shred(new FileShredderArgs(new List<string> { file }, ShredderMethods.Basic_Random_1_Pass));
            Assert.Equal(EResponse.WORKING, started.Response);
            ShredderResponse status;
            var until = DateTime.Now.AddSeconds(30);
            while ((status = shredder.GetStatus()).Response == EResponse.WORKING && DateTime.Now < until)
                Thread.Sleep(50);

            Assert.False(File.Exists(file));
            Assert.Contains(file, status.FinishedArgs.DeletedFilesAndFolders);
        }
    }
}
