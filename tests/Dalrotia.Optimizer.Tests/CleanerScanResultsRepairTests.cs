using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Core.DeviceOptimization;
using Dalrotia.Optimizer.Core.DeviceOptimization.Scanner;
using Dalrotia.Optimizer.Core.Host.Services;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.Optimizer.Tests
{
    /// <summary>
    /// The cleaner's chain in the worker's container (its Program joins the host's database and services modules):
    /// the privacy scan writes the found items to the result tables, the results page (host's result items service)
    /// lists them, the user's unchecks stay, and the worker's cleaner repairs the checked rows.
    /// </summary>
    public class CleanerScanResultsRepairTests : IDisposable
    {
        /// <summary>The licence check stays: the scans begin behind it with the test's own paid answer.</summary>
        internal class PaidLicence : LicenseService, ILicenseServiceHost
        {
            public new LicenseFeatureResponse GetFeature(LicenseFeatureArgs args) =>
                new LicenseFeatureResponse { Response = EResponse.Success, Available = LicenseFeatureAvailable.Available };
        }

        /// <summary>The native privacy engine's place (its library is Windows-only): hands out the items, records the repaired ones.</summary>
        private class PrivacyEngine : ICleanerBackend
        {
            public ICleanerItem[] Found;
            public readonly List<ICleanerItem> Repaired = new List<ICleanerItem>();
            public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
            {
                foreach (var item in Found) callback.OnNewItem(item);
                return 0;
            }
            public int RepairItem(ICleanerItem item) { Repaired.Add(item); return 0; }
            public int CancelScan() => 0;
            public int StartRepair(string backupfile) => 0;
            public int FinishRepair() => 0;
        }

        /// <summary>The native definition-file loader's place: it hands out the product's exclusions file.</summary>
        private class ExclusionsFile : IDefinitionFileLoaderBackend
        {
            public string Text;
            public bool Load(ref string content, string filename, string section = null)
            {
                if (filename != @"sdf\exclusions.sdf") return false;
                content = Text;
                return true;
            }
            public bool Expand(ref string content, int session) => true;
            public bool LoadWinApp2(ref string content, string filename, Winapp2CleanerType cleanerType) => false;
        }

        private readonly string _category = "STR_TEST_" + Guid.NewGuid().ToString("N");
        private readonly string _dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cleaner-" + Guid.NewGuid().ToString("N"));
        private readonly IUnityContainer _container = new UnityContainer();
        private readonly PrivacyEngine _engine = new PrivacyEngine();
        private readonly IResultItemsServiceHost _results;

        public CleanerScanResultsRepairTests()
        {
            typeof(Cleaner).Assembly.GetType("Dalrotia.Optimizer.Core.DeviceOptimization.Program")
                .GetMethod("InitializeServices", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { _container });
            _container.RegisterInstance<ILicenseServiceHost>(_container.Resolve<PaidLicence>());
            _container.RegisterInstance<ICleanerBackend>(CleanerName.Privacy.ToString(), _engine);
            _results = _container.Resolve<IResultItemsServiceHost>();
            _engine.Found = new ICleanerItem[]
            {
                new FileCleanerItem { Content = CleanerItemContent.File, RuleCategory = _category, RuleSubcategory = "Files", Checked = 1, FilePath = _dir, FileName = "a.log", Size = 100 },
                new FileCleanerItem { Content = CleanerItemContent.File, RuleCategory = _category, RuleSubcategory = "Files", Checked = 0, FilePath = _dir, FileName = "b.log", Size = 50 },
                new RegistryCleanerItem { Content = CleanerItemContent.Registry, RuleCategory = _category, RuleSubcategory = "Entries", Checked = 1, Key = @"HKEY_CURRENT_USER\Software\Test", Item = "Recent" },
                new DatabaseCleanerItem { Content = CleanerItemContent.Database, RuleCategory = _category, RuleSubcategory = "Entries", Checked = 1, Database = _dir + "/places.sqlite", Query = "DELETE FROM h", Value = "example.org" },
            };
        }

        public void Dispose()
        {
            foreach (var table in Tables.Concat(new[] { "CleanerItemsCache" }))
                _container.Resolve<IDatabaseService>().Delete(table, new Dictionary<string, string> { { "RuleCategory", _category } });
        }

        private static readonly string[] Tables = { "CleanerFileItems", "CleanerRegistryItems", "CleanerDatabaseItems" };

        /// <summary>A scan as the master scan runs it: the result tables cleared, the scanner run to its end, the results cache rebuilt.</summary>
        private void Scan(bool clear = true)
        {
            var db = _container.Resolve<IDatabaseService>();
            if (clear)
                foreach (var table in Tables) db.Clear(table);
            var scanner = _container.Resolve<PrivacyScanner>();
            Assert.Equal(EResponse.Ok, scanner.StartScan(new ScannerStartScanArgs { SessionId = 1, Mode = MasterScannerMode.Complete }).Response);
            Assert.True(SpinWait.SpinUntil(() => scanner.GetStatus().Response == EResponse.Idle, 20000));
            ResultItemsCache.Rebuild(db);
        }

        private List<ResultSubcategory> Subcategories()
        {
            _results.QueryCategories(new QueryCategoriesArgs { Mode = MasterScannerMode.Complete });
            QueryCategoriesResponse response = null;
            Assert.True(SpinWait.SpinUntil(() => (response = _results.GetQueryCategories()).Response != EResponse.Busy, 10000));
            return response.Categories.Where(c => c.CategoryName == _category).SelectMany(c => c.Subcategories).OrderBy(s => s.Subcategory).ToList();
        }

        private List<T> Items<T>(string subcategory) where T : class
        {
            _results.QuerySubcategoryItems(new CategoryArgs { Category = _category, Subcategory = subcategory });
            Assert.True(SpinWait.SpinUntil(() => _results.GetItemTypeQuerySubcategoryItems().Response != EResponse.Busy, 10000));
            return _results.GetQuerySubcategoryItemsByType<T>().Items;
        }

        [Fact]
        public void Scanned_rows_reach_the_results_pages_categories_and_items()
        {
            Scan();
            var subcategories = Subcategories();
            Assert.Equal(new[] { "Entries", "Files" }, subcategories.Select(s => s.Subcategory));
            Assert.Equal(new[] { 2L, 2L }, subcategories.Select(s => s.ItemsCount));
            // A subcategory holding items its rules leave unchecked starts unchecked (the paid category grey-out).
            Assert.Equal(new[] { true, false }, subcategories.Select(s => s.Checked));
            var files = subcategories[1];
            Assert.Equal(new[] { 1L, 100L, 150L }, new[] { files.ItemsChecked, files.ItemsCheckedSize, files.ItemsSize });

            var fileItems = Items<FileResultItem>("Files").OrderBy(f => f.FileName).ToList();
            Assert.Equal(new[] { "a.log", "b.log" }, fileItems.Select(f => f.FileName));
            Assert.Equal(new[] { 100L, 50L }, fileItems.Select(f => f.Size));
            Assert.Equal(new[] { true, false }, fileItems.Select(f => f.Checked));
            Assert.All(fileItems, f => Assert.Equal(_dir, f.Path));
            Assert.Equal("Recent", Items<RegistryResultItem>("Entries").Single().Item);
            var database = Items<DatabaseResultItem>("Entries").Single();
            Assert.Equal(new[] { _dir + "/places.sqlite", "example.org" }, new[] { database.Database, database.Value });
        }

        // The user's unchecks are kept: a category stays unchecked, and an item unchecked before a new scan stays so.
        [Fact]
        public void Unchecks_are_kept_across_a_new_scan()
        {
            Scan();
            var first = Items<FileResultItem>("Files").Single(f => f.FileName == "a.log");
            _results.SetCategoryChecked(new SetCategoryCheckedArgs { Category = _category, Value = false });
            _results.SetItemChecked(new SetItemCheckedArgs { Category = _category, Subcategory = "Files", ItemContent = (int)CleanerItemContent.File, Id = first.Id, Value = false });
            Assert.True(SpinWait.SpinUntil(() => _results.GetStatusSetCategoryItemsChecked().Response == EResponse.Done, 10000));

            Scan(false);
            Assert.Equal(new[] { false, false }, Subcategories().Select(s => s.Checked));
            Assert.Equal(new[] { false, false }, Items<FileResultItem>("Files").Select(f => f.Checked));
        }

        // The repair takes the checked rows of the checked subcategories: one the user unchecks keeps its rows,
        // and Files (unchecked by its rules, the grey-out) is repaired once the user checks it, its unchecked file left.
        [Fact]
        public void Repair_takes_the_checked_rows_of_the_checked_subcategories()
        {
            Scan();
            RepairStatusResponse Repair(string check, string uncheck)
            {
                _results.SetSubcategoryChecked(new SetCategoryCheckedArgs { Category = _category, Subcategory = check, Value = true });
                _results.SetSubcategoryChecked(new SetCategoryCheckedArgs { Category = _category, Subcategory = uncheck, Value = false });
                Assert.True(SpinWait.SpinUntil(() => _results.GetStatusSetCategoryItemsChecked().Response == EResponse.Done, 10000));
                var cleaner = _container.Resolve<Cleaner>();
                Assert.Equal(EResponse.Successful, cleaner.StartRepair(new RepairStartRepairArgs()).Response);
                Assert.True(SpinWait.SpinUntil(() => cleaner.GetStatus().Response == EResponse.Finished, 10000));
                return cleaner.GetStatus();
            }
            var status = Repair("Files", "Entries");
            Assert.Equal(new[] { 1L, 100L }, new[] { status.TotalRepairedItems, status.TotalRepairedSize });
            var file = (FileCleanerItem)_engine.Repaired.Single();
            Assert.Equal(new object[] { _dir, "a.log", 100L }, new object[] { file.FilePath, file.FileName, file.Size });
            status = Repair("Entries", "Files");
            Assert.Equal(new[] { 2L, 0L }, new[] { status.TotalRepairedItems, status.TotalRepairedSize });
            Assert.Equal("Recent", _engine.Repaired.OfType<RegistryCleanerItem>().Single().Item);
            Assert.Equal("example.org", _engine.Repaired.OfType<DatabaseCleanerItem>().Single().Value);
            // The repaired rows are gone; the unchecked file is left.
            ResultItemsCache.Rebuild(_container.Resolve<IDatabaseService>());
            Assert.Equal(new[] { "Files" }, Subcategories().Select(s => s.Subcategory));
        }

        // A repair whose engine's cleaning task fails (the host's privacy engine: its native library is not here) still
        // ends, with its checked rows left unrepaired.
        [Fact]
        public void Repair_ends_when_the_engines_cleaning_task_fails()
        {
            Scan();
            _container.RegisterInstance<ICleanerBackend>(CleanerName.Privacy.ToString(), new PrivacyCleanerBackend());
            var cleaner = _container.Resolve<Cleaner>();
            Assert.Equal(EResponse.Successful, cleaner.StartRepair(new RepairStartRepairArgs()).Response);
            Assert.True(SpinWait.SpinUntil(() => cleaner.GetStatus().Response == EResponse.Finished, 10000));
            Assert.Equal(0L, cleaner.GetStatus().TotalRepairedItems);
        }

        // A built-in exclusion (sdf\exclusions.sdf, a "File=<pattern>" line) keeps its file out of the scan's results.
        [Fact]
        public void Built_in_exclusions_keep_their_files_out_of_a_scan()
        {
            _container.RegisterInstance<IDefinitionFileLoaderBackend>(new ExclusionsFile { Text = "File=" + System.IO.Path.Combine(_dir, "a.*") });
            Scan();
            Assert.Equal(new[] { "b.log" }, Items<FileResultItem>("Files").Select(f => f.FileName));
        }
    }
}
