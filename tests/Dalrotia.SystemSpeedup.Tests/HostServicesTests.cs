using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;
using HostModule = Dalrotia.SystemSpeedup.Core.Host.Services.Module;

namespace Dalrotia.SystemSpeedup.Tests
{
    /// <summary>The host services (095) as the host program (120) joins them: the host Module resolved from Unity.</summary>
    public class HostServicesTests : HostModuleTests
    {



        [Fact] // one-click scan: the master scanner starts over one scanner per cleaner the worker scans; a second start waits for the first
        public void Master_scan_starts_over_the_cleaner_scanners()
        {
            IMasterScannerServiceHost master = _container.Resolve<IMasterScannerServiceHost>(); // Start/Cancel/GetStatus on the contract the pipe dispatches on
            var args = new MasterServiceStartScanArgs { SessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId, Mode = MasterScannerMode.OneClickFix };
            Assert.Equal(EResponse.Success, master.Start(args).Response);
            Assert.Equal(EResponse.InvalidState, master.Start(args).Response);
            var scanners = (System.Collections.IDictionary)typeof(Dalrotia.SystemSpeedup.Core.Host.Services.HostMasterScannerService)
                .GetField("_scanners", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(master);
            Assert.Equal(new[] { CleanerName.Junk, CleanerName.Registry, CleanerName.Privacy, CleanerName.Recycle, CleanerName.Msi }, scanners.Keys.Cast<CleanerName>().ToArray());
            // The worker cannot run here (nor can the Msi scan without its backend): each scanner ends, the scan finishes.
            var status = master.GetStatus();
            for (var i = 0; i < 300 && status.Response != EResponse.Finished; i++, status = master.GetStatus()) Thread.Sleep(100);
            Assert.Equal(EResponse.Finished, status.Response);
            Assert.Equal(100, status.Statistics.Progress);
        }

        [Fact] // internal scheduler: a client's task is made from its id and can then be removed by name; an id with no task is not supported
        public void Scheduler_service_adds_a_client_task_by_its_id()
        {
            var scheduler = _container.Resolve<ISchedulerService>();
            Assert.Equal(EResponse.Success, scheduler.AddTask(new ScheduledTaskArgs { TaskId = ScheduledTaskId.DisableSilentMode }).Response);
            Assert.NotEqual(EResponse.Failed, scheduler.RemoveTask(new ScheduledTaskRemoveArgs { Name = "DisableSilentMode" }).Response);
            Assert.Equal(EResponse.Failed, scheduler.RemoveTask(new ScheduledTaskRemoveArgs { Name = "DisableSilentMode" }).Response);
            Assert.Equal(EResponse.NotSupported, scheduler.AddTask(new ScheduledTaskArgs { TaskId = ScheduledTaskId.MigrateToMsconfigBootOptimizer }).Response);
        }

        [Fact] // boot optimizer tick (asked for by the tray): once the system is ready, the latest boot time goes to the tray's popup marker
        public void Boot_optimizer_tick_signals_the_boot_time_to_the_tray()
        {
            var marker = Path.Combine(Dalrotia.SystemSpeedup.Core.Common.Library.UserModeHelper.FullSessionDir, "systemready.t");
            File.Delete(marker);
            _container.Resolve<IDatabaseService>().Insert("BootOptimizerHistory", new Dictionary<string, string>
            {
                { "Date", TableHelper.FromDateTime(DateTime.UtcNow) }, { "BootTime", "42" }, { "Optimized", "0" }, { "Reason", "0" }
            });
            var task = ScheduledTaskFactory.Create(new ScheduledTaskArgs { TaskId = ScheduledTaskId.BootOptimizerTick, SessionId = 1 }, _container);
            try
            {
                task.Start();
                Assert.Equal("42", File.ReadAllText(marker));
                File.Delete(marker);
                task.Start(); // the same boot is signalled once
                Assert.False(File.Exists(marker));
            }
            finally { File.Delete(marker); }
        }

        [Fact] // maintenance task: reads its settings (119's ISettingsService) and the junk found (IStatisticsService); an unlicensed machine is only notified
        public void Maintenance_task_notifies_of_issues_over_its_thresholds()
        {
            var settings = _container.Resolve<ISettingsServiceHost>();
            settings.Init();
            Assert.Same(settings, _container.Resolve<ISettingsService>());
            settings.SetValue(new SettingsSetArgs { Section = SettingsSections.SystemCare, Key = "MaintenanceTaskPeriod", Value = "30" });
            settings.SetValue(new SettingsSetArgs { Section = SettingsSections.SystemCare, Key = SystemCareKeys.MaintenanceMode, Value = "3" }); // clean, were it licensed
            var db = _container.Resolve<IDatabaseService>();
            DbAccessHelper.WriteLongValue(db, "CleanerStatistics", "JunkLastScanFoundItems", 40);
            DbAccessHelper.WriteLongValue(db, "CleanerStatistics", "PrivacyLastScanFoundItems", 20);
            DbAccessHelper.WriteLongValue(db, "CleanerStatistics", "JunkLastScanFoundSize", 4096);
            var file = Path.Combine(Dalrotia.SystemSpeedup.Core.Common.Library.UserModeHelper.FullSessionDir, "issues.inf");
            // the tray's part: it watches issues.inf (making the session folder) before the host's task writes it
            using (new Dalrotia.SystemSpeedup.Core.Common.Library.SessionFileWatcher("issues.inf", delegate { }))
            try
            {
                File.Delete(file);
                var task = (ScheduledTaskBase)ScheduledTaskFactory.Create(new ScheduledTaskArgs { TaskId = ScheduledTaskId.PeriodicCheckForMaintenance }, _container);
                Assert.True(task.PeriodInSec);
                Assert.Equal(30, task.Period);
                task.Start();
                Assert.Equal("60\r\n4096", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Speedup\SystemCare", true))
                {
                    key?.DeleteValue("MaintenanceTaskPeriod", false);
                    key?.DeleteValue(SystemCareKeys.MaintenanceMode, false);
                }
            }
        }

        private static Dictionary<string, string> FileRow(string backend, string subcategory, string name, long size) => new Dictionary<string, string>
        {
            { "Backend", backend }, { "RuleCategory", "STR_CAT_TEMP" }, { "RuleSubcategory", subcategory }, { "RuleChecked", "1" }, { "UserChecked", "1" },
            { "Path", "/tmp" }, { "FileName", name }, { "FileSize", size.ToString() }, { "Attributes", "0" }, { "ItemsCount", "1" }, { "Warning", "" }, { "EntryKey", name },
        };

        private static Dictionary<string, string> RegistryRow(string backend, string subcategory, string item) => new Dictionary<string, string>
        {
            { "Backend", backend }, { "RuleCategory", "STR_CAT_TEMP" }, { "RuleSubcategory", subcategory }, { "RuleChecked", "1" }, { "UserChecked", "1" },
            { "Key", @"HKCU\Software\" + item }, { "Item", item }, { "Warning", "" }, { "EntryKey", backend + item },
        };

        [Fact] // scan results page: a scanner's items (rows of the results table the scan writes) by category with sizes; unchecks are kept
        public void Cleaner_items_list_a_scans_categories_and_keep_unchecks()
        {
            var db = _container.Resolve<IDatabaseService>();
            db.BulkInsert("CleanerFileItems", new List<Dictionary<string, string>> { FileRow("Junk", "STR_SUB_A", "a.tmp", 100), FileRow("Junk", "STR_SUB_A", "b.tmp", 50), FileRow("Junk", "STR_SUB_B", "c.tmp", 7), FileRow("Privacy", "STR_SUB_P", "p.tmp", 9), FileRow("Privacy", "STR_SUB_A", "q.tmp", 5) });
            var items = _container.Resolve<ICleanerItemsServiceHost>(CleanerName.Junk.ToString());
            Func<ICleanerItemsServiceHost, List<CleanerItemsSubcategoryData>> query = service =>
            {
                Assert.Equal(EResponse.Success, service.QueryCategoryResults().Response);
                CleanerItemsQueryCategoriesResultResponse result;
                while ((result = service.GetQueryCategoriesResult()).Response == EResponse.Running) Thread.Sleep(20);
                return Assert.Single(result.Data).Subcategories;
            };

            var subcategories = query(items);
            Assert.Equal(new[] { "STR_SUB_A", "STR_SUB_B" }, subcategories.Select(c => c.Caption).OrderBy(c => c));
            var a = subcategories.Single(c => c.Caption == "STR_SUB_A");
            Assert.True(a.Checked);
            Assert.Equal(2, a.ItemsCount);
            Assert.Equal(150, a.ItemsSize);
            Assert.Equal(150, a.ItemsCheckedSize);

            // the page's search counts the matching items (a raw SQL condition, in the database helper's form)
            Assert.Equal(EResponse.Success, items.QuerySubcategoriesItemsCount(new CleanerItemsQuerySubcategoryItemsCountArgs { Category = "STR_CAT_TEMP", Subcategory = "STR_SUB_A", SearchColumn = "FileName", SearchQuery = "b.t" }).Response);
            CleanerItemsSubcategoriesCountResponse found;
            while ((found = items.GetQuerySubcategoriesItemsCount()).Response == EResponse.Running) Thread.Sleep(20);
            Assert.Equal(1, found.Count);

            items.SetSubcategoryChecked(new CleanerItemsQuerySetSubcategoryValueArgs { Category = "STR_CAT_TEMP", Subcategory = "STR_SUB_A", Value = false });
            db.Delete("CleanerItemsCache", new Dictionary<string, string> { { "Backend", "Junk" } }); // reopened after a new scan: the cache is rebuilt, the uncheck comes from the check store
            Assert.False(query(items).Single(c => c.Caption == "STR_SUB_A").Checked);
            Assert.True(query(items).Single(c => c.Caption == "STR_SUB_B").Checked);

            // checking all of one scanner's categories checks its rows only, not the other scanner's in the shared table
            db.Update("CleanerFileItems", new Dictionary<string, string> { { "UserChecked", "0" } }, new Dictionary<string, string> { { "Backend", "Privacy" } });
            items.SetAllCategoryChecked(new CleanerItemsQuerySetValuesArgs { Value = true, IncludeExpertCategories = true });
            Assert.True(query(items).Single(c => c.Caption == "STR_SUB_A").Checked);

            // a subcategory's check-all (and its recount) and reset touch this scanner's rows only, also where the other scanner has the same subcategory; reset gives the rule's value
            items.SetAllSubcategoryItemsChecked(new CleanerItemsQuerySetSubcategoryValueArgs { Category = "STR_CAT_TEMP", Subcategory = "STR_SUB_A", Value = true });
            while (items.GetCheckAllSubItems().Response == EResponse.Running) Thread.Sleep(20);
            Assert.Equal(2, query(items).Single(c => c.Caption == "STR_SUB_A").ItemsCount);
            items.ResetAllSubcategoryItemsChecked(new CleanerItemsQuerySubcategoryItemsArgs { Category = "STR_CAT_TEMP", Subcategory = "STR_SUB_A" });
            Assert.Equal(2, query(items).Single(c => c.Caption == "STR_SUB_A").ItemsChecked);
            Assert.All(db.Select("CleanerFileItems", new Dictionary<string, string> { { "Backend", "Privacy" } }), r => Assert.Equal("0", r["UserChecked"]));

            // the subcategory's item list and its summary (counts, sizes, checked by the user) hold this scanner's rows only
            var subA = new CleanerItemsQuerySubcategoryItemsArgs { Category = "STR_CAT_TEMP", Subcategory = "STR_SUB_A" };
            Assert.Equal(EResponse.Success, items.QuerySubcategoryItems(subA).Response);
            CleanerItemsQuerySubcategoriesResultResponse listed;
            while ((listed = items.GetQuerySubcategoriesResult()).Response == EResponse.Running) Thread.Sleep(20);
            Assert.Equal(new[] { "a.tmp", "b.tmp" }, listed.Data.Select(i => i.Name).OrderBy(n => n));
            Assert.Equal(EResponse.Success, items.QuerySubcategorySummary(subA).Response);
            CleanerItemsSubcategoriesSummaryResponse summary;
            while ((summary = items.GetSubcategorySummary()).Response == EResponse.Running) Thread.Sleep(20);
            Assert.Equal(new long[] { 2, 2, 150, 150 }, new[] { summary.Count, summary.Checked, summary.TotalFileSize, summary.SelectedFileSize });

            // the privacy scan's registry rows (in the registry results table) stand on the Privacy page by category, with no size; an item's uncheck hits its own row
            db.BulkInsert("CleanerRegistryItems", new List<Dictionary<string, string>> { RegistryRow("Privacy", "STR_SUB_R", "Recent"), RegistryRow("Registry", "STR_SUB_R", "Run") });
            var privacy = _container.Resolve<ICleanerItemsServiceHost>(CleanerName.Privacy.ToString());
            var recent = query(privacy).Single(c => c.Caption == "STR_SUB_R");
            Assert.Equal(new long[] { 1, 0 }, new[] { recent.ItemsCount, recent.ItemsSize });
            var subR = new CleanerItemsQuerySubcategoryItemsArgs { Category = "STR_CAT_TEMP", Subcategory = "STR_SUB_R" };
            Assert.Equal(EResponse.Success, privacy.QuerySubcategoryItems(subR).Response);
            while ((listed = privacy.GetQuerySubcategoriesResult()).Response == EResponse.Running) Thread.Sleep(20);
            var key = Assert.Single(listed.Data);
            Assert.Equal(new[] { @"HKCU\Software\Recent", "Recent" }, new[] { key.Name, key.Value });
            Assert.Equal(EResponse.Success, privacy.SetSubcategoryItemChecked(new CleanerItemsQuerySetValueArgs { Id = key.Id, Value = false }).Response);
            Assert.Equal("0", db.Select("CleanerRegistryItems", new Dictionary<string, string> { { "Id", key.Id.ToString() } })[0]["UserChecked"]);
            Assert.Equal("1", db.Select("CleanerFileItems", new Dictionary<string, string> { { "Id", key.Id.ToString() } })[0]["UserChecked"]);

            // the registry page's subcategory summary counts its rows (the registry table keeps no sizes)
            var registry = _container.Resolve<ICleanerItemsServiceHost>(CleanerName.Registry.ToString());
            Assert.Equal(EResponse.Success, registry.QuerySubcategorySummary(subR).Response);
            while ((summary = registry.GetSubcategorySummary()).Response == EResponse.Running) Thread.Sleep(20);
            Assert.Equal(new long[] { 1, 1, 0 }, new[] { summary.Count, summary.Checked, summary.TotalFileSize });
        }

        [Fact] // data shredder: a partition image made for the test is overwritten in place with the method's passes; the disk list answers
        public void Partition_shredder_overwrites_a_partition_image()
        {
            var image = Path.Combine(_dir, "partition.img");
            File.WriteAllBytes(image, Enumerable.Repeat((byte)0xAB, 256 * 1024).ToArray());
            var shredder = _container.Resolve<IPartitionShredderServiceHost>();
            var args = new PartitionShredderArgs { DeletionMethod = ShredderMethods.Basic_Random_1_Pass, Feature = ShreddingFeature.PartitionWiper, Paths = new List<string> { image } };
            Assert.Equal(EResponse.FunctionStillRunning, shredder.Shred(args).Response);
            var status = shredder.GetStatus();
            for (var i = 0; i < 300 && status.Response == EResponse.FunctionStillRunning; i++, status = shredder.GetStatus()) Thread.Sleep(100);

            Assert.Equal(EResponse.Complete, status.Response);
            Assert.Equal(new[] { image }, status.FinishedArgs.ProcessedPartitions);
            var wiped = File.ReadAllBytes(image);
            Assert.Equal(256 * 1024, wiped.Length);
            Assert.True(wiped.Count(b => b == 0xAB) < wiped.Length / 100);

            shredder.QueryPhysicalDisks(); // through Windows (WMI): none listed here
            for (var i = 0; i < 300 && (status = shredder.GetStatus()).DisksArgs == null; i++) Thread.Sleep(100);
            Assert.NotNull(status.DisksArgs.Disks);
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
            using (var scanner = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Speedup\Scanner", true)) scanner?.DeleteValue(key, false);

            var db = _container.Resolve<IDatabaseService>();
            DbAccessHelper.IncrementLongValue(db, "CleanerStatistics", "TotalRepairRepairedSize", 1000);
            DbAccessHelper.IncrementLongValue(db, "CleanerStatistics", "TotalRepairIssuesSolved", 3);
            var total = _container.Resolve<IStatisticsServiceHost>().GetTotal();
            Assert.Equal(1000, total.TotalCleanerRepairedSize);
            Assert.Equal(3, total.TotalCleanerIssuesSolved);
        }

        [Fact] // desktop cleaner settings: the image list the settings page saves is the one the host then loads
        public void Desktop_cleaner_image_list_saved_through_the_host_loads_back()
        {
            var desktop = _container.Resolve<IDesktopCleanerServiceHost>();
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Dalrotia\SystemSpeedup\ImageExtensions.ini");
            try
            {
                var saved = desktop.SaveExtensions(new DesktopCleanerSaveExtensionsArgs { ConsolidationType = DesktopCleanerConsolidationType.Images, Extensions = new List<string> { ".png", ".heic" } });
                Assert.Equal(EResponse.Ok, saved.Response);
                Assert.Equal(new[] { ".png", ".heic" }, desktop.LoadExtensions(new DesktopCleanerLoadExtensionsArgs { ConsolidationType = DesktopCleanerConsolidationType.Images }).Extensions);
            }
            finally { File.Delete(file); }
        }

        [Fact] // file shredder service: overwrites and deletes the files it is given, then reports what it deleted and the sizes and passes it ran
        public void File_shredder_service_shreds_a_temp_file()
        {
            var file = Path.Combine(_dir, "secret.txt");
            File.WriteAllText(file, "secret data");
            var shredder = _container.Resolve<IFileShredderServiceHost>();

            var started = shredder.Shred(new FileShredderArgs(new List<string> { file }, ShredderMethods.US_DoD_522022_M_E__3_Passes));
            Assert.Equal(EResponse.WORKING, started.Response);
            ShredderResponse status;
            var until = DateTime.Now.AddSeconds(30);
            while ((status = shredder.GetStatus()).Response == EResponse.WORKING && DateTime.Now < until)
                Thread.Sleep(50);

            Assert.False(File.Exists(file));
            Assert.Contains(file, status.FinishedArgs.DeletedFilesAndFolders);
            // The progress page's figures: the run's bytes and passes, and the engine's last write (zero-based last pass, nothing left).
            var progress = status.ProgressArgs;
            Assert.Equal(new long[] { 11, 11, 0 }, new[] { progress.TotalFileSizes, progress.CurrentFileSize, progress.RemainingData });
            Assert.Equal(new[] { 3, 2 }, new[] { progress.TotalPasses, progress.Passes });
        }

        private class JunkRepair : Dalrotia.SystemSpeedup.Core.Host.Services.RepairServiceBase
        {
            public JunkRepair() { Name = "Junk"; RepairFeature = LicenseFeature.JunkCleaner; }
            protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends) { }
        }

        [Fact] // the repair services (RepairServiceBase) start no repair without the licence feature
        public void Repair_is_refused_without_the_licence_feature()
        {
            var repair = new JunkRepair { Container = _container, LicenseService = _container.Resolve<ILicenseServiceHost>() };
            Assert.Equal(EResponse.Unlicensed, repair.StartRepair(new RepairStartRepairArgs()).Response);
            Assert.Equal(EResponse.Done, repair.GetStatus().Response);
        }

        [Fact] // licence features: the free tier's store entry decides; an allowed feature reads Available, a denied one does not
        public void Licence_feature_answer_follows_the_feature_store()
        {
            var licence = _container.Resolve<ILicenseServiceHost>();
            Assert.Equal(LicenseFeatureAvailable.Available, licence.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.GamingOptimizer }).Available);
            Assert.NotEqual(LicenseFeatureAvailable.Available, licence.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.JunkCleaner }).Available);
        }

        [Fact] // error reports: the host saves a created report under the product's report folder
        public void Error_report_service_saves_a_report()
        {
            var id = "SsTest" + Guid.NewGuid().ToString("N");
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "SystemSpeedup", "ErrorReports", id + ".txt");
            try
            {
                var reports = _container.Resolve<IErrorReportServiceHost>();
                Assert.Equal(EResponse.Success, reports.CreateReport(new ErrorReportCreateArgs { Identifier = id, Details = "stack" }).Response);
                Assert.Equal("stack", File.ReadAllText(file));
            }
            finally { File.Delete(file); }
        }

        [Fact] // startup optimizer store: an item added to a location comes back by its id and is gone once deleted
        public void Boot_store_round_trip()
        {
            var store = _container.Resolve<IBootStoreServiceHost>();
            var item = new BootStoreItem { Title = "SsTest", TargetFile = "/bin/true", OptimizedState = BootStoreItemState.Disabled }; // the other texts as a scan leaves them
            item.Publisher = item.UserName = item.TargetIcon = item.TargetArgs = item.SystemEntry = item.SystemPath = item.SystemRestore = item.Description = "";
            Assert.Equal(EResponse.Success, store.AddItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Optimized, Item = item }).Response);
            var id = Assert.Single(store.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Optimized }).ItemIds);
            var back = store.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Optimized, ItemId = id }).Item;
            Assert.Equal("SsTest", back.Title);
            Assert.Equal("/bin/true", back.TargetFile);
            Assert.Equal(BootStoreItemState.Disabled, back.OptimizedState);
            Assert.Equal(EResponse.Success, store.DeleteItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Optimized, ItemId = id }).Response);
            Assert.Empty(store.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Optimized }).ItemIds);
        }

        [Fact] // undo: a registry value backed up into a restore snapshot comes back when the snapshot is restored
        public void Restore_service_brings_back_a_removed_registry_value()
        {
            var sub = @"SOFTWARE\SsTest" + Guid.NewGuid().ToString("N");
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(sub)) key.SetValue("Entry", "data");
            try
            {
                var restore = _container.Resolve<IRestoreServiceHost>();
                var snapshot = restore.NewSnapshot(new RestoreNewSnapshotArgs { SessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId, RestoreType = RestoreType.registry });
                Assert.Equal(EResponse.success, snapshot.Response);
                var item = new RegistryRestoreItem { Key = @"HKEY_LOCAL_MACHINE\" + sub, Item = "Entry" };
                Assert.Equal(EResponse.success, restore.AddItem(new RegistryRestoreAddArgs { SnapshotId = snapshot.SnapshotId, Item = item }).Response);
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sub, true)) key.DeleteValue("Entry"); // as the registry cleaner does

                Assert.NotEqual(EResponse.failure, restore.Restore(new RestoreSnapshotArgs { SnapshotId = snapshot.SnapshotId }).Response);
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sub)) Assert.Equal("data", key.GetValue("Entry"));
            }
            finally
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(sub, false);
            }
        }

        [Fact] // startup snapshot (an earlier version's BootRestoreSnapshots table, kept while empty): the found entries go in as
               // unchanged default rows; restoring it needs nothing changed for them, answers Ok and deletes the snapshot
        public void Boot_restore_of_a_snapshot_with_unchanged_default_rows_succeeds()
        {
            new TableCreator(_container.Resolve<IDatabaseService>()).Setup(new BootRestoreSnapshotsTable());
            var item = new BootStoreItem { Title = "SsTest", TargetFile = "/bin/true", OriginalState = BootStoreItemState.Enabled }; // as a scan leaves it
            item.Publisher = item.UserName = item.TargetIcon = item.TargetArgs = item.SystemEntry = item.SystemPath = item.SystemRestore = item.Description = "";
            Assert.Equal(EResponse.Success, _container.Resolve<IBootStoreServiceHost>().AddItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Found, Item = item }).Response);
            var restore = _container.Resolve<IBootRestoreServiceHost>();
            var snapshot = restore.NewSnapshot(new BootRestoreNewSnapshotArgs { SessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId });
            Assert.Equal(EResponse.Ok, snapshot.Response);
            Assert.Equal("SsTest", Assert.Single(restore.GetSnapShotDetails(new BootRestoreSnapshotArgs { SnapshotId = snapshot.Id }).Items).Title);

            Assert.Equal(EResponse.Ok, restore.Restore(new BootRestoreSnapshotArgs { SnapshotId = snapshot.Id }).Response);
            Assert.Empty(restore.GetSnapshots().Snapshots);
        }

        private class LockFreedBeforeLastTry : Dalrotia.SystemSpeedup.Core.Host.Services.HostBootStoreService, IBootStoreServiceHost
        {
            private int _tries;

            public new DefaultResponse BeginUpdate(BootStoreBeginEndUpdateArgs args)
            {
                if (++_tries == 21) EndUpdate(args); // the other holder lets go before the restore's last try (1 + 1000 ms / 50 ms)
                return base.BeginUpdate(args);
            }
        }

        [Fact] // startup restore: the store's lock, held by another update, is taken on the restore's last try; the restore
               // writes the store back and lets the lock go
        public void Boot_restore_releases_a_store_lock_taken_on_the_last_try()
        {
            new TableCreator(_container.Resolve<IDatabaseService>()).Setup(new BootRestoreSnapshotsTable());
            var store = _container.Resolve<LockFreedBeforeLastTry>();
            var item = new BootStoreItem { Title = "SsTest", TargetFile = "/bin/true", OriginalState = BootStoreItemState.Enabled };
            item.Publisher = item.UserName = item.TargetIcon = item.TargetArgs = item.SystemEntry = item.SystemPath = item.SystemRestore = item.Description = "";
            store.AddItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Found, Item = item });
            var restore = (Dalrotia.SystemSpeedup.Core.Host.Services.BootRestoreService)_container.Resolve<IBootRestoreServiceHost>();
            restore.BootStoreService = store;
            var snapshot = restore.NewSnapshot(new BootRestoreNewSnapshotArgs { SessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId });
            var upper = new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Upper };
            Assert.Equal(EResponse.Success, ((Dalrotia.SystemSpeedup.Core.Host.Services.HostBootStoreService)store).BeginUpdate(upper).Response);

            Assert.Equal(EResponse.Ok, restore.Restore(new BootRestoreSnapshotArgs { SnapshotId = snapshot.Id }).Response);
            Assert.Equal(EResponse.Success, ((Dalrotia.SystemSpeedup.Core.Host.Services.HostBootStoreService)store).BeginUpdate(upper).Response);
        }

        [Fact] // startup restore: the store's lock stays held by another update for the whole wait; nothing is written back,
               // so the restore answers an error and keeps the snapshot for another try
        public void Boot_restore_keeps_the_snapshot_when_the_store_lock_is_not_taken()
        {
            new TableCreator(_container.Resolve<IDatabaseService>()).Setup(new BootRestoreSnapshotsTable());
            var item = new BootStoreItem { Title = "SsTest", TargetFile = "/bin/true", OriginalState = BootStoreItemState.Enabled };
            item.Publisher = item.UserName = item.TargetIcon = item.TargetArgs = item.SystemEntry = item.SystemPath = item.SystemRestore = item.Description = "";
            var restore = (Dalrotia.SystemSpeedup.Core.Host.Services.BootRestoreService)_container.Resolve<IBootRestoreServiceHost>();
            restore.BootStoreService.AddItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Found, Item = item });
            var snapshot = restore.NewSnapshot(new BootRestoreNewSnapshotArgs { SessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId });
            var upper = new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.Upper };
            Assert.Equal(EResponse.Success, restore.BootStoreService.BeginUpdate(upper).Response);

            Assert.Equal(EResponse.RetryableError, restore.Restore(new BootRestoreSnapshotArgs { SnapshotId = snapshot.Id }).Response);
            Assert.Equal(snapshot.Id, Assert.Single(restore.GetSnapshots().Snapshots).Id);
            restore.BootStoreService.EndUpdate(upper);
        }

        [Fact] // registry cleaner: a clean of checked results makes its restore snapshot under the type the undo reads
        public void Clean_snapshot_is_one_the_restore_reads()
        {
            _container.Resolve<IDatabaseService>().BulkInsert("CleanerRegistryItems", new List<Dictionary<string, string>> { RegistryRow("Registry", "STR_SUB_R", "Run") });
            _container.Resolve<IMasterCleanerServiceHost>().Start(new MasterServiceStartCleanArgs { SessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId });
            Assert.Single(_container.Resolve<IRestoreServiceHost>().GetSnapshots(new RestoreGetSnapshotsArgs { RestoreType = RestoreType.registry }).Snapshots);
        }

        [Fact] // network traffic: the host samples the adapters' byte counters over one second; the client proxy (127) polls
               // the status as long as it answers InProgress
        public void Network_traffic_is_sampled_through_the_host_service()
        {
            var traffic = _container.Resolve<INetworkTrafficServiceHost>();
            Assert.Equal(EResponse.PROCESSED, traffic.StartGetNetworkTraffic().Response);
            var status = (NetworkTrafficResponse)Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes.PipeServiceHelper.WaitForQueryResult(traffic.GetStatusNetworkTraffic, 100, 20000);
            Assert.Equal(EResponse.SUCCESS, status.Response);
            Assert.NotNull(status.Traffic);
            Assert.True(status.Traffic.BytesReceived >= 0 && status.Traffic.BytesSend >= 0);
        }

        [Fact] // startup optimizer analysis: the machine's Run values become registry startup items; the product's own are left out
        public void Startup_analysis_finds_the_registry_run_entries()
        {
            const string run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            var name = "SsTest" + Guid.NewGuid().ToString("N");
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(run))
            {
                key.SetValue(name, "/bin/sh -c true");
                key.SetValue(name + "Own", @"C:\Program Files\Dalrotia\Speedup.exe");
            }
            try
            {
                var items = _container.Resolve<IBootScanBackend>().GetRegistryStartup(System.Diagnostics.Process.GetCurrentProcess().SessionId);
                var item = Assert.Single(items, i => i.Title == name && !i.IsWow64); // Mono has one registry view: the 64-bit pass finds it again
                Assert.Equal(BootStoreItemState.Enabled, item.CurrentState);
                Assert.Equal(BootStoreItemState.RecommendedDisabled, item.RecommendedState);
                Assert.Equal("/bin/sh -c true", item.Value);
                Assert.DoesNotContain(items, i => i.Title == name + "Own");
            }
            finally
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(run, true))
                {
                    key.DeleteValue(name, false);
                    key.DeleteValue(name + "Own", false);
                }
            }
        }
    }
}
