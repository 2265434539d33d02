using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;
using HostModule = Dalrotia.SystemSpeedup.Core.Host.Services.Module;

namespace Dalrotia.SystemSpeedup.Tests
{
    /// <summary>The boot time, power mode, real-time optimizer and repair services of the host Module (095), brain.sqlite in a temp folder.</summary>
    public class BootPowerTests : HostModuleTests
    {



        /// <summary>Stands in for the Windows power schemes (powrprof).</summary>
        private class FakePowerSchemes : IPowerSchemeManagerBackend
        {
            public readonly ManualResetEventSlim Switched = new ManualResetEventSlim();
            public string GetActiveScheme() => "{381B4222-F694-41F0-9685-FF5BB260DF2E}";
            public string GetSchemeList() => GetActiveScheme();
            public void SetActiveScheme(string scheme) { if (scheme == GetActiveScheme()) Switched.Set(); }
            public bool GetActiveOverlayScheme(out string scheme) { scheme = Guid.Empty.ToString("B"); return false; }
            public bool SetActiveOverlayScheme(string scheme) => false;
        }

        [Fact] // boot time history: stored boots come back newest first; boots over the 900 s limit are left out
        public void Boot_time_history_comes_from_the_boot_optimizer_history()
        {
            var db = _container.Resolve<IDatabaseService>();
            void Boot(int daysAgo, uint seconds, bool optimized) => db.Insert("BootOptimizerHistory", new Dictionary<string, string>
            {
                { "Date", TableHelper.FromDateTime(DateTime.UtcNow.Date.AddDays(-daysAgo)) }, { "BootTime", seconds.ToString() },
                { "Optimized", TableHelper.FromBool(optimized) }, { "Reason", "0" },
            });
            Boot(3, 80, false);
            Boot(2, 50, true);
            Boot(1, 950, false);
            Boot(0, 45, false);
            var history = _container.Resolve<IBootTimeServiceHost>().GetHistory(new BootTimeGetHistoryArgs { NumOfLastItems = 10 });
            Assert.Equal(EResponse.Ok, history.Response);
            Assert.Equal("45,50,80", string.Join(",", history.Items.Select(i => i.Duration)));
            Assert.Equal(1, history.LastOptimizationIndex);
        }

        [Fact] // power modes: without the power profiles licence feature a switch sets only the Windows power scheme (the active one for a state switch), then reports done
        public void Power_mode_switch_without_licence_sets_only_the_power_scheme()
        {
            var power = new FakePowerSchemes();
            _container.RegisterInstance<IPowerSchemeManagerBackend>(power);
            var service = _container.Resolve<IPowerModeServiceHost>();
            Assert.Equal(EResponse.OPERATION_INITIATED, service.SwitchCurrentState(new SwitchStateRequest { PowerState = PowerState.Balanced }).Response);
            // the active scheme set again; no services profile without the feature. With no licence stored yet (a fresh
            // machine) the licence check first waits up to 20 s for the launcher's ACP, which is not there.
            Assert.True(power.Switched.Wait(40000));
            SwitchServicesProgress progress = null;
            for (int i = 0; i < 100 && progress?.Response != EResponse.Completed; i++, Thread.Sleep(100))
                progress = service.GetSwitchingProgress();
            Assert.Equal(100, progress.Percentage);
        }

        [Fact] // real-time optimizer: the hard-coded exclusions (system processes) are listed as the optimizer never changes them
        public void Real_time_optimizer_lists_its_hardcoded_exclusions()
        {
            var list = _container.Resolve<IRealTimeOptimizerServiceHost>()
                .GetProcessList(new RealTimeOptimizerGetProcessListArgs { ListName = RealTimeOptimizerSettingsLists.HardcodedExcludeList }).List;
            Assert.Contains(list, item => item.Name == "csrss");
        }

        [Fact] // utils: the local drives, loaded in the background when the service starts, name the root file system
        public void Utils_service_lists_the_local_drives()
        {
            var drives = _container.Resolve<IUtilsServiceHost>().GetLocalDrives();
            Assert.Equal(EResponse.Success, drives.Response);
            Assert.Contains(drives.Drives, drive => drive.Name == "/" && drive.Type == UtilsGetDrivesType.Fixed);
        }

        [Fact] // disk profiles: the three presets for the disks found (no disk information here: the hard disk presets)
        public void Disk_optimizer_offers_the_three_presets()
        {
            var profiles = _container.Resolve<IDiskOptimizerServiceHost>().GetProfiles();
            Assert.Equal(EResponse.Success, profiles.Response);
            var types = profiles.Profiles.Select(p => p.Type).ToList(); // compared one by one: the enum has alias names (MoreSpace = Capacity ...)
            Assert.True(types.SequenceEqual(new[] { DiskOptimizerProfileType.Capacity, DiskOptimizerProfileType.Reliability, DiskOptimizerProfileType.Performance }));
        }

        [Fact] // startup analysis (boot scan over the scan, apply and protect services): the free tier lacks the boot analyzer feature
        public void Boot_scan_is_refused_without_the_boot_analyzer_feature()
        {
            var scan = _container.Resolve<IBootScanServiceHost>();
            Assert.Equal(EResponse.NotAllowed, scan.Analyze(new BootScanAnalyzeArgs { SessionId = 1 }).Response);
            Assert.Equal(EResponse.Idle, scan.GetStatus().Response);
        }

        [Fact] // installed programs: an Uninstall key of the machine is listed with its texts once the background query is done
        public void Uninstaller_lists_an_installed_program()
        {
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            var name = "SsApp" + Guid.NewGuid().ToString("N");
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(uninstall + name))
            {
                key.SetValue("DisplayName", name);
                key.SetValue("Publisher", "Test");
                key.SetValue("UninstallString", "/bin/true");
            }
            try
            {
                var service = _container.Resolve<IUninstallerServiceHost>();
                Assert.Equal(EResponse.Success, service.QueryApplicationsList(new ApplicationQueryArgs { RequestedApplicationType = ApplicationType.Application }).Response);
                ApplicationsListResponse list = null;
                for (int i = 0; i < 100 && list?.Ready != true; i++, Thread.Sleep(100))
                    list = service.GetApplicationsList();
                var item = Assert.Single(list.Applications, a => a.Name == name);
                Assert.Equal("Test", item.Publisher);
                Assert.Equal("/bin/true", item.UninstallString);
            }
            finally { Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(uninstall + name, false); }
        }

        [Fact] // repair: the repair a cleaner's proxy reaches (registered under its name) starts nothing without that cleaner's licence feature
        public void Cleaner_repair_is_not_allowed_without_its_licence_feature()
        {
            var repair = _container.Resolve<IRepairServiceHost>(CleanerName.Junk.ToString());
            Assert.Equal(EResponse.NotAllowed, repair.StartRepair(new RepairStartRepairArgs { SnapshotId = 1 }).Response);
        }
    }
}
