using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalrotia.Optimizer.Analyzer;
using Dalrotia.Optimizer.Analyzer.Scanners;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Services;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.Optimizer.Tests
{
    public class HostTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "opt-host-" + Guid.NewGuid().ToString("N"));

        public HostTests() => Directory.CreateDirectory(_dir);

        public void Dispose() { try { Directory.Delete(_dir, true); } catch (IOException) { } }

        [Fact]
        public void Junk_scan_counts_the_matching_files_of_a_folder()
        {
            File.WriteAllText(Path.Combine(_dir, "a.tmp"), "12345");
            Directory.CreateDirectory(Path.Combine(_dir, "sub"));
            File.WriteAllText(Path.Combine(_dir, "sub", "b.tmp"), "123");
            File.WriteAllText(Path.Combine(_dir, "keep.txt"), "x");
            var rule = (JunkSearchRule)Activator.CreateInstance(typeof(JunkSearchRule), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { _dir, "*.tmp", true, 0u, false }, null);
            // Its constructor loads the built-in rules through the Windows shell (shell32), so it is made without it.
            var scanner = (JunkScanner)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(JunkScanner));
            scanner.Rules = new System.Collections.Generic.List<JunkSearchRule> { rule };
            long count = 0, size = 0;
            Assert.True(scanner.CalculateJunk(ref count, ref size));
            Assert.Equal(2, count);
            Assert.Equal(8, size);
        }

        private static IUnityContainer HostContainer()
        {
            var container = new UnityContainer();
            container.Resolve<Dalrotia.Optimizer.Core.Host.Services.Module>().Initialize();
            return container;
        }

        // HostServiceContext's constructor first opens a hidden window (an X display under Mono), so its
        // start and stop steps are run on a context made without it.
        [Fact]
        public void Host_start_up_and_stop_run_to_their_end()
        {
            Dalrotia.Optimizer.Common.Tools.Log.Init("Optimizer", "Optimizer", false);
            using (var container = HostContainer())
            {
                var type = typeof(Dalrotia.Optimizer.Service.HostServiceContext);
                var context = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
                type.GetField("_container", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(context, container);
                type.GetMethod("StartServices", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(context, null);
                type.GetMethod("StopServices", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(context, null);

                var log = string.Join("\n", Dalrotia.Optimizer.Common.Tools.Log.GetLogLogHistory());
                Assert.DoesNotContain("StartServices error", log);
                Assert.Contains("Host service started", log);
                Assert.DoesNotContain("StopServices error", log);
                Assert.Contains("Host service stopped", log);
            }
        }

        [Fact]
        public void Host_module_serves_the_desktop_cleaner_extensions()
        {
            using (var container = HostContainer())
            {
                var response = container.Resolve<IDesktopCleanerServiceHost>().LoadExtensions(new DesktopCleanerLoadExtensionsArgs { ConsolidationType = DesktopCleanerConsolidationType.Images });
                Assert.Equal(EResponse.Success, response.Response);
                Assert.Contains(".png", response.Extensions);
            }
        }

        [Fact]
        public void Settings_read_back_what_was_set()
        {
            using (var container = HostContainer())
            {
                var settings = container.Resolve<ISettingsServiceHost>();
                var key = "Test" + Guid.NewGuid().ToString("N");
                Assert.Equal(EResponse.Success, settings.SetValue(new SettingsSetArgs { Section = "General", Key = key, Value = "bar" }).Response);
                Assert.Equal(EResponse.Success, settings.SetValue(new SettingsSetArgs { Section = "General", Key = key + "N", Value = "42" }).Response);
                Assert.Equal("bar", settings.GetValue(new SettingsGetArgs { Section = "General", Key = key, Default = "x" }).Value);
                Assert.Equal("42", settings.GetValue(new SettingsGetArgs { Section = "General", Key = key + "N", Default = "0" }).Value);
                using (var general = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Optimizer\General", true))
                {
                    Assert.Equal(42, general.GetValue(key + "N"));
                    general.DeleteValue(key);
                    general.DeleteValue(key + "N");
                }
            }
        }

        // A full scan also counts the boot scan among its scanners.
        [Theory]
        [InlineData(MasterScannerMode.OneClickFix)]
        [InlineData(MasterScannerMode.Full)]
        public void Master_scan_runs_each_scanner_to_its_end(MasterScannerMode mode)
        {
            using (var container = HostContainer())
            {
                var master = container.Resolve<IMasterScannerServiceHost>();
                Assert.Equal(EResponse.Success, master.Start(new MasterServiceStartScanArgs { SessionId = 1, Mode = mode }).Response);
                // Without a licence or the native scanner library each scanner ends at once; the scan then finishes.
                var status = master.GetStatus();
                for (var i = 0; i < 300 && status.Response != EResponse.Finished; i++, status = master.GetStatus()) System.Threading.Thread.Sleep(100);
                Assert.Equal(EResponse.Finished, status.Response);
                Assert.Equal(100, status.Statistics.Progress);
            }
        }

        // Each mode the callers ask for (the one-click repair's Defrag, the pages' Analyze, the boot apply's BootTime)
        // has its script and its stage list; a mode the script map lacks ends its run and frees the defragmenter.
        [Fact]
        public void Defragmenter_runs_by_the_script_modes_and_ends_a_run_it_has_no_script_for()
        {
            foreach (Core.Common.Library.Defragmenter.DefragmenterMode mode in Enum.GetValues(typeof(Core.Common.Library.Defragmenter.DefragmenterMode)))
                Assert.True(ProgressStages.StagesPerMode.ContainsKey(mode) && Core.Host.Services.Utilities.DefragScripts.GetSriptName(mode).EndsWith(".sdf"), mode.ToString());
            Assert.Equal("DefragDisk.sdf", Core.Host.Services.Utilities.DefragScripts.GetSriptName(Core.Common.Library.Defragmenter.DefragmenterMode.Defrag));
            Assert.Equal("BootDisk.sdf", Core.Host.Services.Utilities.DefragScripts.GetSriptName(Core.Common.Library.Defragmenter.DefragmenterMode.BootTime));
            using (var container = HostContainer())
            {
                var defragmenter = container.Resolve<IDefragmenterServiceHost>();
                var drive = new DefragmenterDrive { Drive = 'Q', Mode = (Core.Common.Library.Defragmenter.DefragmenterMode)99 };
                Assert.Equal(EResponse.Success, defragmenter.Start(new StartDefragmenterArgs { Requester = DefragRequester.User, Drives = new System.Collections.Generic.List<DefragmenterDrive> { drive } }).Response);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => defragmenter.GetStatus().Response == EResponse.Idle, 10000));
            }
        }

        /// <summary>The native defrag engine's place (Core.Defrag.dll): records the run it is given and ends it.</summary>
        private class DefragEngine : Core.Host.Services.Utilities.IDefragDll
        {
            public string Started;
            public event Core.Host.Services.Utilities.OnProgressHandler OnProgress;
            public event Core.Host.Services.Utilities.OnNextStageHandler OnNextStage;
            public event Action OnFinished;
            public event Action OnReleased;
            public bool IsBusy() => false;
            public string GetStatistics(Core.Host.Services.Utilities.DefragStatistics stat) => "";
            public bool Start(string volume, Core.Host.Services.Utilities.DefragScripts.ScriptNames script, int dbgLevel)
            {
                Started = volume + script;
                OnFinished?.Invoke();
                return true;
            }
            public void Stop() { }
        }

        // Hyper Boost (paid, automatic mode): past the startup items the optimize defragments the system drive at boot time.
        [Fact]
        public void Hyper_boost_optimize_runs_its_boot_defrag()
        {
            using (var container = HostContainer())
            {
                container.RegisterInstance<ILicenseServiceHost>(container.Resolve<CleanerScanResultsRepairTests.PaidLicence>());
                var engine = new DefragEngine();
                container.RegisterInstance<Core.Host.Services.Utilities.IDefragDll>(engine);
                var boot = container.Resolve<IBootApplyServiceHost>();
                Assert.Equal(EResponse.Success, boot.Optimize(new BootApplyOptimizeArgs { Mode = BootOptimizeMode.Automatic, Items = new System.Collections.Generic.List<BootApplyOptimizeItem>() }).Response);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => boot.GetStatus().Response != EResponse.Running, 30000));
                Assert.Equal(BootOptimizationStage.Completed, boot.GetStatus().Stage);
                Assert.Equal("C:BootDisk", engine.Started);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => !BootOptimizerScripts.IsRunning(), 10000)); // its end script arms the restarts
            }
        }

        // Boot optimize with a restore point (the page's default): a restore point that cannot be created (its native API
        // is not here) still lets the optimize end.
        [Fact]
        public void Boot_optimize_ends_when_its_restore_point_cannot_be_created()
        {
            using (var container = HostContainer())
            {
                container.RegisterInstance<ILicenseServiceHost>(container.Resolve<CleanerScanResultsRepairTests.PaidLicence>());
                var boot = container.Resolve<IBootApplyServiceHost>();
                Assert.Equal(EResponse.Success, boot.Optimize(new BootApplyOptimizeArgs { Mode = BootOptimizeMode.Manual, CreateRestorePoint = true, RestorePointName = "Test", Items = new System.Collections.Generic.List<BootApplyOptimizeItem>() }).Response);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => boot.GetStatus().Response != EResponse.Running, 10000));
                Assert.Equal(BootOptimizationStage.Completed, boot.GetStatus().Stage);
            }
        }

        // Network traffic (tools board): the client proxy (025) polls the status while it answers that the sampling runs,
        // then hands the sampled traffic to the page.
        [Fact]
        public void Network_traffic_poll_waits_for_the_sample()
        {
            using (var container = HostContainer())
            {
                var traffic = container.Resolve<INetworkTrafficServiceHost>();
                Assert.Equal(EResponse.Success, traffic.StartGetNetworkTraffic().Response);
                var status = (NetworkTrafficResponse)new Dalrotia.Optimizer.Infrastructure.Communication.Pipes.ServiceCommunicationBase()
                    .WaitForQueryResult(traffic.GetStatusNetworkTraffic, 100, 20000);
                Assert.Equal(EResponse.Finished, status.Response);
                Assert.NotNull(status.Traffic);
            }
        }

        [Fact]
        public void Defragmenter_statistics_list_the_last_run_per_drive()
        {
            using (var container = HostContainer())
            {
                var db = container.Resolve<Dalrotia.Optimizer.Infrastructure.Database.IDatabaseService>();
                var row = new System.Collections.Generic.Dictionary<string, string> { { "Drive", "Q" } };
                db.Delete(DefragmenterStatisticsTable.Name, row);
                row["LastDefragmentation"] = TableHelper.FromDateTime(new DateTime(2020, 5, 1, 10, 0, 0));
                db.Insert(DefragmenterStatisticsTable.Name, row);

                var drive = container.Resolve<IDefragmenterServiceHost>().GetStatistics().Drives.Single(d => d.Drive == "Q");
                Assert.Equal(new DateTime(2020, 5, 1, 10, 0, 0), drive.LastDefragmentation);
                db.Delete(DefragmenterStatisticsTable.Name, new System.Collections.Generic.Dictionary<string, string> { { "Drive", "Q" } });
            }
        }

        // The host's database that another program holds locked is kept: opening fails for now, and its rows are read
        // once the lock is gone.
        [Fact]
        public void A_locked_database_keeps_its_rows()
        {
            var path = Path.Combine(_dir, "locked.db");
            var backend = new Dalrotia.Optimizer.Infrastructure.Database.SQLite.DatabaseBackendSQLite();
            using (var other = new System.Data.SQLite.SQLiteConnection("Data Source=" + path))
            {
                other.Open();
                using (var command = other.CreateCommand())
                {
                    command.CommandText = "CREATE TABLE t (v TEXT); INSERT INTO t VALUES ('kept'); BEGIN EXCLUSIVE;";
                    command.ExecuteNonQuery();
                }
                backend.Open(path);
            }
            Assert.Equal("kept", backend.ExecuteRead("SELECT v FROM t", new System.Collections.Generic.List<string>()).Single()["v"]);
            backend.Close();
        }

        [Fact]
        public void Without_a_licence_paid_features_stay_locked()
        {
            using (var container = HostContainer())
            {
                var license = container.Resolve<ILicenseServiceHost>();
                license.Init();
                Assert.Equal(LicenseProduct.Free, license.GetLicense().Product);
                Assert.NotEqual(LicenseFeatureAvailable.Available, license.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.PowerModes }).Available);
                // A paid power-mode switch applies the mode's service profile through the registered changer, and reports
                // through its logger; without the feature the switch sets the power scheme alone and reports it done.
                Assert.True(container.IsRegistered<IPowerModeServiceChanger>());
                var power = container.Resolve<IPowerModeServiceHost>();
                Assert.Equal(EResponse.Success, power.SwitchCurrentMode(new SwitchModeRequest(PowerMode.Turbo, null, false)).Response);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => power.GetSwitchingProgress().Response == EResponse.Finished, 10000));
                Assert.Equal(100, power.GetSwitchingProgress().Percentage);
            }
        }

        [Fact]
        public void Expired_or_stale_licence_records_are_not_paid()
        {
            var record = new LicenseStoreBackendData { Id = "a-1", Serial = "S", LastCheckDate = DateTime.Now, ExpirationDate = DateTime.Now.AddDays(30) };
            Assert.Equal(LicenseStoreBackendProduct.Optimizer, record.Product());
            record.LastCheckDate = DateTime.Now.AddMonths(-4);
            Assert.Equal(LicenseStoreBackendProduct.Free, record.Product());
            record.ExpirationDate = DateTime.Now.AddDays(-1);
            Assert.True(record.Available());
            Assert.Equal(LicenseStoreBackendProduct.Free, record.Product());
        }

        private static int RunWorker(string args)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(HostTests).Assembly.Location), "Dalrotia.Optimizer.Core.DeviceOptimization.exe");
            var mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + args) { UseShellExecute = false, CreateNoWindow = true };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info))
            {
                Assert.True(p.WaitForExit(60000));
                return p.ExitCode;
            }
        }

        [Fact]
        public void Worker_rejects_missing_and_unknown_commands()
        {
            Assert.Equal(254, RunWorker("") & 0xFF);
            Assert.Equal(255, RunWorker("Defragment 1") & 0xFF);
            // Each scanner command is a cleaner's name plus "Scanner"; past the command line the scan needs the native library.
            Assert.NotEqual(255, RunWorker("RecycleScanner 1") & 0xFF);
            Assert.Equal(0, RunWorker("ValidShortcut \"" + Path.Combine(Path.GetTempPath(), "none.lnk") + "\""));
        }
    }
}
