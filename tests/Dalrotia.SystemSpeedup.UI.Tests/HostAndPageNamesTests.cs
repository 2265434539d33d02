using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces.BackendInterfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;
using ManualProductUpdateResult = Dalrotia.SystemSpeedup.Core.Services.Interface.ManualProductUpdateResult;

namespace Dalrotia.SystemSpeedup.UI.Tests
{
    /// <summary>Jobs where the host (095, its Module over 101's database in a temp folder) answers under one name and the
    /// pages (140, over 127's proxies reaching the host in-process) test another, and the proxies' own file jobs.</summary>
    public class HostAndPageNamesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ssn-" + Guid.NewGuid().ToString("N"));
        private readonly UnityContainer _host = new UnityContainer();
        private readonly UnityContainer _ui = new UnityContainer();

        public HostAndPageNamesTests()
        {
            Directory.CreateDirectory(_dir);
            _host.RegisterType<IModule, Core.Host.Database.Module>(typeof(Core.Host.Database.Module).FullName, new ContainerControlledLifetimeManager());
            var db = (Core.Host.Database.Module)_host.Resolve<IModule>(typeof(Core.Host.Database.Module).FullName);
            db.DatabaseName = Path.Combine(_dir, "brain.sqlite");
            db.Initialize();
            _host.Resolve<Core.Host.Services.Module>().Initialize();
            _ui.RegisterType(typeof(IModule), typeof(Core.Client.Services.Module), typeof(Core.Client.Services.Module).FullName, new ContainerControlledLifetimeManager());
            _ui.Resolve<IModule>(typeof(Core.Client.Services.Module).FullName).Initialize();
            _ui.RegisterInstance<IClientCommunicationService>(new Loopback(_host));
        }

        public void Dispose()
        {
            _host.Resolve<Infrastructure.Database.IDatabaseService>().Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        [Fact] // data shredder page: the disk list arrives once the host has listed the disks (none through WMI here), not at once without them
        public void Partition_shredder_disk_query_answers_with_the_disk_list()
        {
            var shredder = _ui.Resolve<IPartitionShredderServiceClient>();
            var answered = new ManualResetEventSlim();
            PartitionShredderQueryAllPhysicalDisksEventArgs disks = null;
            shredder.OnDisks += (sender, e) => { disks = e; answered.Set(); };
            shredder.QueryPhysicalDisks();
            Assert.True(answered.Wait(20000));
            Assert.NotNull(disks?.Disks);
        }

        [Fact] // driver list page: when the host refuses to start the driver list service, the query still ends with an answer
        public void Driver_list_query_ends_when_the_host_refuses_it()
        {
            _ui.RegisterType<IClientCommunicationService, Core.Client.Services.Services.ClientCommunicationService>();
            _ui.RegisterInstance<IConnectionServiceClient>(new RefusingConnection());
            var answered = new ManualResetEventSlim();
            DriverListResponse list = null;
            var drivers = _ui.Resolve<IDriverListServiceClient>();
            drivers.OnFinishedQueryDrivers += response => { list = response; answered.Set(); };
            drivers.QueryDriverList();
            Assert.True(answered.Wait(10000));
            Assert.NotEqual(EResponse.Ok, list.Response);
        }

        [Fact] // power modes (system tools board): a switch the host refuses still ends, reported as not done, so the page leaves its busy state
        public void Power_mode_switch_ends_when_the_host_refuses_it()
        {
            _ui.RegisterType<IClientCommunicationService, Core.Client.Services.Services.ClientCommunicationService>();
            _ui.RegisterInstance<IConnectionServiceClient>(new RefusingConnection());
            var ended = new ManualResetEventSlim();
            var result = NotificationResult.Success;
            var power = _ui.Resolve<IPowerModeServiceClient>();
            power.OnSwitchCurrentMode += r => { result = r; ended.Set(); };
            power.SwitchCurrentMode(new SwitchModeRequest(PowerMode.Eco, null, false));
            Assert.True(ended.Wait(10000));
            Assert.NotEqual(NotificationResult.Success, result);
        }

        [Fact] // power modes (system tools board): the query the page starts with, which the host initiates, brings the host's scheme list
        public void Power_scheme_query_brings_the_hosts_scheme_list()
        {
            _host.RegisterInstance<IPowerSchemeManagerBackend>(new PowerSchemes());
            var answered = new ManualResetEventSlim();
            List<Core.Services.PowerScheme> schemes = null;
            var power = _ui.Resolve<IPowerModeServiceClient>();
            power.OnQueryPowerSchemes += list => { schemes = list; answered.Set(); };
            power.QuerySchemes();
            Assert.True(answered.Wait(10000));
            Assert.Equal("Balanced", schemes.Single().FriendlyName);
        }

        [Fact] // large folder finder: deleting a folder removes a link inside it to a folder elsewhere, not the linked folder's files
        public void Large_folder_delete_keeps_the_files_a_link_inside_points_to()
        {
            var outside = Directory.CreateDirectory(Path.Combine(_dir, "outside")).FullName;
            File.WriteAllText(Path.Combine(outside, "keep.txt"), "x");
            var selected = Directory.CreateDirectory(Path.Combine(_dir, "selected")).FullName;
            File.WriteAllText(Path.Combine(selected, "big.bin"), new string('x', 1000));
            using (var ln = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ln", "-s \"" + outside + "\" \"" + Path.Combine(selected, "link") + "\"") { UseShellExecute = false }))
                ln.WaitForExit();

            var response = _ui.Resolve<ILargeFolderFinderServiceClient>().DeleteFolderOrFileWithUserRights(selected, true);

            Assert.True(File.Exists(Path.Combine(outside, "keep.txt")));
            Assert.False(Directory.Exists(selected));
            Assert.Equal(1000, response.DeletedFileSize);
        }

        private static int Session => System.Diagnostics.Process.GetCurrentProcess().SessionId;

        [Fact] // startup optimizer (paid): the scan stores a Run entry where the page lists the found entries; the optimize (High, with a
               // restore point) disables it, keeps it among the optimized entries and goes on to the boot defrag
        public void Boot_scan_lists_an_entry_and_its_optimize_runs()
        {
            _host.RegisterInstance<ILicenseServiceHost>(new Licensed());
            const string run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            var name = "SsTest" + Guid.NewGuid().ToString("N");
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(run)) key.SetValue(name, "/bin/sh -c true");
            try
            {
                var scan = _host.Resolve<IBootScanServiceHost>();
                var store = _host.Resolve<IBootStoreServiceHost>();
                Assert.Equal(EResponse.Success, scan.Analyze(new BootScanAnalyzeArgs { SessionId = Session }).Response);
                Assert.True(SpinWait.SpinUntil(() => scan.GetStatus().Response == EResponse.Idle, 20000));
                var found = store.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Found }).ItemIds
                    .Select(id => store.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Found, ItemId = id }).Item)
                    .First(i => i.Title == name);

                var apply = _host.Resolve<IBootApplyServiceHost>();
                Assert.Equal(EResponse.Success, apply.Optimize(new BootApplyOptimizeArgs
                {
                    SessionId = Session, CreateRestorePoint = true, RestorePointName = "boot", Mode = BootOptimizeMode.High,
                    Items = new List<BootApplyOptimizeItem> { new BootApplyOptimizeItem { Id = found.Id, NewState = BootStoreItemState.Disabled } }
                }).Response);
                Assert.True(SpinWait.SpinUntil(() => apply.GetStatus().Stage == BootOptimizationStage.PreDefragmenting
                                                      || apply.GetStatus().Stage == BootOptimizationStage.Defragmenting, 20000));
                var optimized = store.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Optimized }).ItemIds
                    .Select(id => store.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Optimized, ItemId = id }).Item);
                Assert.Equal(BootStoreItemState.Disabled, optimized.Single(i => i.Title == name).OptimizedState);
                apply.Cancel(); // the native defrag engine is not here
                Assert.True(SpinWait.SpinUntil(() => apply.GetStatus().Stage != BootOptimizationStage.Canceling, 20000));
            }
            finally
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(run, true)) key.DeleteValue(name, false);
                foreach (var approved in new[] { "Run", "Run32" }) // where the disable marks it
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\" + approved, true))
                        key?.DeleteValue(name, false);
            }
        }

        [Theory] // startup optimizer (paid) for a user's session with a session file, as the tray writes it: the page's scan (127's proxy)
               // ends with the host's and lists the Run entry; the page's optimize (Normal) reports the host's end; the boot watch
               // finds the entry the user enabled again, optimizes it again and returns; the optimize's snapshot is one the restore reads
               // (a removed entry is put back from its backup)
        [InlineData(BootStoreItemState.Disabled)]
        [InlineData(BootStoreItemState.Removed)]
        public void Boot_optimizer_follows_the_host_for_a_session_with_a_session_file(BootStoreItemState state)
        {
            _host.RegisterInstance<ILicenseServiceHost>(new Licensed());
            const int session = 1;
            var user = new Core.Common.Library.UserModeHelper(session);
            user.WriteEnvVarList();
            const string run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", approved = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
            var name = "SsTest" + Guid.NewGuid().ToString("N");
            Func<bool> disabled = () => { using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(approved)) return (key?.GetValue(name) as byte[])?[0] == 3; }, changed = () =>
                { using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(run)) return disabled() || key.GetValue(name) == null; };
            var exe = Path.Combine(Path.GetTempPath(), name + ".exe"); // a target that exists, as the restore checks it
            File.WriteAllText(exe, "");
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(run)) key.SetValue(name, exe);
            try
            {
                var scan = _ui.Resolve<IBootScanServiceClient>();
                var scanned = new ManualResetEventSlim();
                scan.OnFinished += cancelled => scanned.Set();
                scan.Analyze(new BootScanAnalyzeArgs { SessionId = session });
                Assert.True(scanned.Wait(20000));
                var store = _ui.Resolve<IBootStoreServiceClient>();
                var found = store.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Found }).ItemIds
                    .Select(id => store.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Found, ItemId = id }).Item)
                    .First(i => i.Title == name);

                var apply = _ui.Resolve<IBootApplyServiceClient>();
                bool? optimized = null;
                apply.OnFinished += (done, cancelled) => optimized = done;
                apply.Optimize(new BootApplyOptimizeArgs { SessionId = session, Mode = BootOptimizeMode.Normal,
                    Items = new List<BootApplyOptimizeItem> { new BootApplyOptimizeItem { Id = found.Id, NewState = state } } });
                Assert.True(SpinWait.SpinUntil(() => optimized.HasValue, 20000));
                Assert.True(optimized);
                Assert.True(changed());

                if (state == BootStoreItemState.Disabled)
                {
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(approved, true)) key.DeleteValue(name); // the user enables it again
                    Assert.True(System.Threading.Tasks.Task.Run(() => _host.Resolve<IBootWatchServiceHost>().Run(session)).Wait(20000));
                    Assert.True(disabled());
                }

                var restore = _host.Resolve<IRestoreServiceHost>(); // the boot snapshots, as the uninstall reads them (its fallback after them needs Windows' startup folders)
                var startup = new RestoreGetSnapshotsArgs { RestoreType = RestoreType.startup };
                Assert.Equal(EResponse.Ok, restore.Restore(new RestoreSnapshotArgs { SnapshotId = restore.GetSnapshots(startup).Snapshots.Single().SnapshotId }).Response);
                Assert.Empty(restore.GetSnapshots(startup).Snapshots); // restored, then deleted
                Assert.False(changed()); // the entry is back as it was
            }
            finally
            {
                File.Delete(user.GetUserVarsFileName());
                File.Delete(exe);
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(run, true)) key.DeleteValue(name, false);
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(approved, true)) key?.DeleteValue(name, false);
            }
        }

        [Fact] // one-click fix: a repair with a restore point (the default) makes the point through 127's proxy as the optimize page
               // does (140 OptimizationViewModel, whose scanner items hold WPF brushes Mono can't load): start, wait until the
               // host rests again, repair, finish, wait again; both waits end, through the host's own backend (Windows' System
               // Restore, which here answers as when it is turned off: ERROR_SERVICE_DISABLED, and the repair goes on)
        public void Repair_with_a_restore_point_ends()
        {
            var restore = _ui.Resolve<ISystemRestoreServiceClient>();
            restore.StartCreate(new SystemRestoreStartCreateArgs { Name = "repair" });
            SystemRestoreCreateStatusResponse status = null;
            Assert.True(SpinWait.SpinUntil(() => (status = restore.GetCreateStatus()).Status == SystemRestoreCreateStatus.Done, 3000));
            Assert.Equal(1058, status.ErrorCode);
            restore.FinishCreate();
            Assert.True(SpinWait.SpinUntil(() => restore.GetCreateStatus().Status == SystemRestoreCreateStatus.Done, 3000));
        }

        [Fact] // disk tools board: a disk the host rates Critical (its health status or an attribute at its threshold) is shown Bad
        public void Disk_health_caption_shows_the_hosts_rating()
        {
            var board = new DiskToolsBoardViewModel { SmartStatus = SmartStatus.Critical };
            Assert.Equal(Localization.DiskOverviewStatusBad, board.SmartStatusCaption);
            board.SmartStatus = SmartStatus.Normal;
            Assert.Equal(Localization.DiskOverviewStatusGood, board.SmartStatusCaption);
        }

        // About: the host's check answers what the page shows for the updater's answer: a new version to download, "no update",
        // a failed check (the page's notice itself takes WPF brushes, which Mono lacks)
        [Fact]
        public void Available_update_is_offered()
        {
            var updater = new Updater();
            _host.RegisterInstance<IProductUpdateBackend>(updater);
            var update = _ui.Resolve<IManualProductUpdateServiceClient>();
            foreach (var (answer, shown) in new[] { (1, ManualProductUpdateResult.UpdateAvailable), (0, ManualProductUpdateResult.NoUpdateAvailable), (-1, ManualProductUpdateResult.ConnectFailed) })
            {
                updater.Answer = answer;
                Assert.Equal(EResponse.Success, update.Check().Response);
                Assert.Equal(EResponse.InProgress, update.GetStatus().Response); // the page polls while the check runs
                ManualProductUpdateGetStatusResponse status = null;
                Assert.True(SpinWait.SpinUntil(() => (status = update.GetStatus()).Response == EResponse.Success, 10000));
                Assert.Equal(shown, status.Result);
            }
        }

        [Fact] // About: a check whose updater answers at once (its program missing or failing) leaves the host free for the next
               // check; such a check can end before the host stores its task (a few times in 1000)
        public void Check_after_a_quick_check_is_accepted()
        {
            _host.RegisterInstance<IProductUpdateBackend>(new Updater { AtOnce = true });
            var update = _ui.Resolve<IManualProductUpdateServiceClient>();
            for (var i = 0; i < 5000; i++)
            {
                Assert.Equal(EResponse.Success, update.Check().Response);
                SpinWait.SpinUntil(() => update.GetStatus().Response == EResponse.Success, 10000); // the page's poll
            }
        }

        [Fact] // Settings > Exclusions: a file added on the page is saved, and a scan's exclusions (as the junk scanner loads them) skip it
        public void Excluded_file_is_saved_and_skipped_by_a_scan()
        {
            var file = Path.Combine(_dir, "keep.txt");
            _ui.RegisterInstance<IOpenFileDialog>(new PickFile { FileNames = new[] { file } });
            _ui.RegisterInstance<IFolderBrowserDialog>(new PickFile());
            var type = typeof(MainWindowViewModel).Assembly.GetType("Dalrotia.SystemSpeedup.UI.ViewModels.SettingsExclusionsPageViewModel"); // internal
            var page = (ViewModel2)_ui.Resolve(type); // not shown: showing it also asks COM for the cookie list, which aborts Mono
            ((System.Windows.Input.ICommand)type.GetProperty("AddFileCommand").GetValue(page)).Execute(null);
            var exclusions = _host.Resolve<IExclusionListServiceHost>();
            try
            {
                Assert.Contains(file, exclusions.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.File }).List);
                var scan = new CleanerExclusions();
                scan.Init(_host);
                scan.Load(ExclusionType.PATH, Session);
                Assert.True(scan.Match(ExclusionType.PATH, file));
                Assert.False(scan.Match(ExclusionType.PATH, file + ".other"));
            }
            finally
            {
                var list = exclusions.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.File }).List;
                exclusions.SetList(new SetExclusionListRequest { ExclusionType = ExclusionType.File, List = list.Where(f => f != file).ToList() });
                }
        }

        [Fact] // settings drive list: the machine's fixed drive (here the root file system) is listed
        public void Drive_list_shows_the_fixed_drive()
        {
            var drives = new SettingsParameterDriveListInfo(_ui);
            drives.QueryDrives();
            Assert.Contains((IEnumerable<SettingsParameterDiveListItemInfo>)drives.Drives, d => d.Letter == "/");
        }

        /// <summary>The licence answer of a paid product (the tests begin behind the licence checks).</summary>
        private class RefusingConnection : IConnectionServiceClient
        {
            public ConnectionCreateServiceResponse CreateService(ConnectionCreateServiceArgs args) => new ConnectionCreateServiceResponse { Response = EResponse.Error };
            public DefaultResponse StartHost(int timeout) => new DefaultResponse { Response = EResponse.Error };
            public DefaultResponse Connect(int timeout) => new DefaultResponse { Response = EResponse.Error };
            public DefaultResponse Disconnect() => new DefaultResponse { Response = EResponse.Failed };
            public bool IsConnected() => false;
        }

        private class Licensed : ILicenseServiceHost
        {
            public LicenseResponse GetLicense() => new LicenseResponse();
            public LicenseFeatureResponse GetFeature(LicenseFeatureArgs args) => new LicenseFeatureResponse { Available = LicenseFeatureAvailable.Available };
            public DefaultResponse OpenConnect(ConnectSectionArgs args) => new DefaultResponse();
            public DefaultResponse ActivateLicense(LicenseActivateArgs args) => new DefaultResponse();
            public event LicenseValidatedEventHandler LicenseValidated { add { } remove { } }
            public DefaultResponse Init() => new DefaultResponse();
            public DefaultResponse UpdateAmeStatus() => new DefaultResponse();
            public DefaultResponse ValidateLicense(ValidateLicenseArgs args) => new DefaultResponse();
        }

        /// <summary>Stands in for Windows' power schemes: the balanced one, active.</summary>
        private class PowerSchemes : IPowerSchemeManagerBackend
        {
            private const string Balanced = "{381B4222-F694-41F0-9685-FF5BB260DF2E}";
            private string _active = Balanced;
            public string GetActiveScheme() => _active;
            public string GetSchemeList() => "{\"SchemeList\":[{\"Guid\":\"" + Balanced + "\",\"FriendlyName\":\"Balanced\"}]}";
            public void SetActiveScheme(string scheme) => _active = scheme;
            public bool GetActiveOverlayScheme(out string scheme) { scheme = Guid.Empty.ToString("B"); return false; }
            public bool SetActiveOverlayScheme(string scheme) => false;
        }

        /// <summary>Stands in for the product's updater program: 1 a new version, 0 none, else an error.</summary>
        private class Updater : IProductUpdateBackend
        {
            public int Answer;
            public bool AtOnce;
            public int Check() { if (!AtOnce) Thread.Sleep(1000); return Answer; }
            public int Download(string tempdir) => -1;
            public int DownloadAndInstall(int verysilent) => -1;
        }

        private class PickFile : IOpenFileDialog, IFolderBrowserDialog
        {
            public bool Multiselect { get; set; }
            public string[] FileNames { get; set; }
            public string SelectedPath { get; set; }
            public bool? ShowDialog() => true;
        }

    }
}
