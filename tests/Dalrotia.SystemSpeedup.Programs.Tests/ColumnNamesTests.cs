using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.DeviceOptimization.Command;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;
using HostModule = Dalrotia.SystemSpeedup.Core.Host.Services.Module;
using Module = Dalrotia.SystemSpeedup.Core.Host.Database.Module;

/// <summary>
/// Rows that the host services (095) and the worker (123) write and read by the columns of 101's tables, joined as the
/// programs join them: the database module, brain.sqlite in a temp folder, the host Module.
/// </summary>
public class ColumnNamesTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "ssc-" + Guid.NewGuid().ToString("N"));
    // A recycle bin at the file system's root, as the recycle bin backend only deletes inside one.
    private readonly string _bin = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "$Recycle.Bin", "ssc-" + Guid.NewGuid().ToString("N"));
    private readonly UnityContainer _container;

    public ColumnNamesTests()
    {
        Directory.CreateDirectory(_bin);
        _container = ScanResultsPagesTests.LicensedHost(_dir);
    }

    public void Dispose()
    {
        _container.Dispose();
        try { Directory.Delete(_dir, true); Directory.Delete(_bin, true); } catch (IOException) { }
    }

    /// <summary>Stands in for Speedup.dll's engines: reports the given startup entries or cleaner items.</summary>
    private class Engine : IBootOptimizerBackend, ICleanerBackend
    {
        public StartupEntry[] Entries = new StartupEntry[0];
        public ICleanerItem[] Items = new ICleanerItem[0];
        public int Analyze(SpeedupInterface.IBootOptimizerAnalyzeCallback callback, int sessionId)
        {
            callback.OnInitialize();
            foreach (var entry in Entries) callback.OnNewItem(entry);
            callback.OnDeinitialize();
            return 0;
        }
        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            foreach (var item in Items) callback.OnNewItem(item);
            return 0;
        }
        public int Optimize(SpeedupInterface.BootOptimizerItem item, int newstate) => 0;
        public int StartDelayed(int sessionId, int kind, bool async) => 0;
        public int StartOptimize(string backupfile) => 0;
        public int FinishOptimize() => 0;
        public int Migrate(int sessionId) => 0;
        public int CancelScan() => 0;
        public int StartRepair(string backupfile) => 0;
        public int RepairItem(ICleanerItem item) => 0;
        public int FinishRepair() => 0;
    }

    /// <summary>A startup folder entry for all users, as the boot optimizer reports it.</summary>
    private class StartupEntry : SpeedupInterface.BootOptimizerItem
    {
        public string Title { get; set; }
        public string location => @"C:\Programs\" + Title + ".exe";
        public int Tag { get; set; }
        public int Type => 0;
        public SpeedupInterface.CleanerItemRoot RegRoot => (SpeedupInterface.CleanerItemRoot)176;
        public string Description => "";
        public string Publisher => "";
        public int Flags => 0;
        public int Advice => 1;
        public string RegPath => @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\StartUp\" + Title + ".lnk";
        public string RegKey => "";
        public string RegValue => "";
        public string RegItem => "";
        public int RegAttributes => 0;
        public string GroupTitle => "";
        public int GroupId => 0;
        public int Important => 0;
    }

    private T Run<T>(Func<T> get, Func<T, bool> pending)
    {
        var result = get();
        for (var i = 0; i < 500 && pending(result); i++, result = get()) Thread.Sleep(20);
        return result;
    }

    // 123's commands as Program runs them; their progress lines go to stdout.
    private static void Execute(IDeviceOptimizationCommand command, string argument)
    {
        var console = Console.Out;
        Console.SetOut(new StringWriter());
        try { Assert.True(command.Execute(new[] { argument })); }
        finally { Console.SetOut(console); }
    }

    [Fact] // startup guard: the remembered entries are stored, so the tray's check sees an entry that turned itself on again
    public void Startup_guard_keeps_its_list_and_reports_a_changed_entry()
    {
        var engine = new Engine { Entries = new[] { new StartupEntry { Title = "a" }, new StartupEntry { Title = "b", Tag = (int)StartupState.Disabled } } };
        _container.RegisterInstance<IBootOptimizerBackend>(engine);
        var guard = _container.Resolve<IStartupGuardService>();
        var session = System.Diagnostics.Process.GetCurrentProcess().SessionId;
        Assert.Equal(EResponse.Ok, guard.RememberCurrentState(new StartupGuardRememberCurrentStateArgs { SessionId = session }).Response);
        Assert.Equal(2, _container.Resolve<IDatabaseService>().SelectCount("StartupGuardItems", new DatabaseBackendExecuteResultItem()));

        engine.Entries[1].Tag = (int)StartupState.Enabled;
        var change = Assert.Single(guard.GetChanges(new StartupGuardGetChangesArgs { SessionId = session }).Items);
        Assert.Equal(new object[] { "b", StartupState.Disabled, StartupState.Enabled, @"C:\Programs\b.exe" }, new object[] { change.Name, change.OldState, change.State, change.Location });
    }

    [Fact] // one-click results page: an uncheck of the boot items category is kept when the next scan rebuilds its row
    public void Boot_items_category_keeps_its_uncheck()
    {
        var results = _container.Resolve<IResultItemsServiceHost>();
        results.SetSubcategoryChecked(new SetCategoryCheckedArgs { Category = "STR_CAT_BOOT_ITEMS", Subcategory = "STR_CAT_BOOT_ITEMS", Value = false });
        Run(results.GetStatusSetCategoryItemsChecked, r => r.Response == EResponse.Pending);
        var db = _container.Resolve<IDatabaseService>();
        db.Clear("CleanerItemsCache");
        ResultItemsCache.UpdateBootItemsCategory(db, 3); // as the master scan ends
        Assert.Equal(EResponse.Success, results.QueryCategories(new QueryCategoriesArgs { Mode = MasterScannerMode.MasterScannerModeScan }).Response);
        var categories = Run(results.GetQueryCategories, r => r.Response == EResponse.Pending).Categories;
        Assert.False(categories.SelectMany(c => c.Subcategories).Single(s => s.Subcategory == "STR_CAT_BOOT_ITEMS").Checked);
    }

    [Fact] // benefits chart: a repair (123 /cleaner) stores the issues it fixed and the space it freed; the statistics list them
    public void Repair_benefits_reach_the_benefits_history()
    {
        _container.Resolve<IDatabaseService>().BulkInsert("CleanerFileItems", new[] { "a.tmp", "b.tmp" }.Select(name =>
        {
            File.WriteAllText(Path.Combine(_bin, name), new string('x', 100));
            return new Dictionary<string, string> { { "Backend", "Recycle" }, { "RuleCategory", "STR_CAT_RECYCLE_BIN" }, { "RuleSubcategory", "STR_CAT_RECYCLE_BIN" },
                { "RuleChecked", "1" }, { "UserChecked", "1" }, { "Path", _bin }, { "FileName", name }, { "FileSize", "100" }, { "Attributes", "0" },
                { "ItemsCount", "1" }, { "Warning", "" }, { "EntryKey", Path.Combine(_bin, name) } };
        }).ToList());
        var command = _container.RegisterType<IDeviceOptimizationCommand, CleanerCommand>("cleaner").Resolve<IDeviceOptimizationCommand>("cleaner");
        Execute(command, "/cleaner");

        var statistics = _container.Resolve<IStatisticsServiceHost>();
        var fixes = Assert.Single(statistics.GetBenefits(new StatisticsGetBenefitsArgs { UserBenefit = UserBenefit.IssuesFixed, MaxItemsCount = 7 }).Items);
        var space = Assert.Single(statistics.GetBenefits(new StatisticsGetBenefitsArgs { UserBenefit = UserBenefit.DiskSpaceFreedUp, MaxItemsCount = 7 }).Items);
        Assert.Equal(new[] { 2L, 200L }, new[] { fixes.Value, space.Value });
    }

    [Fact] // recycle bin scan (123 /Recyclescanner): its rows name the file's folder and name on the one-click results page
    public void Recycle_bin_scan_rows_have_path_and_file_name()
    {
        _container.RegisterInstance<ICleanerBackend>("Recycle", new Engine { Items = new ICleanerItem[] { new FileCleanerItem { Content = CleanerItemContent.File,
            RuleCategory = "STR_CAT_RECYCLE_BIN", RuleSubcategory = "STR_CAT_RECYCLE_BIN", Checked = 1, FilePath = _bin, FileName = "old.doc", Size = 1, EntryKey = Path.Combine(_bin, "old.doc") } } });
        var command = _container.RegisterType<IDeviceOptimizationCommand, ScannerCommand>("Recyclescanner").Resolve<IDeviceOptimizationCommand>("Recyclescanner");
        command.SetCleaner(CleanerName.Recycle);
        Execute(command, "/Recyclescanner");

        var results = _container.Resolve<IResultItemsServiceHost>();
        Assert.Equal(EResponse.Success, results.QuerySubcategoryItems(new CategoryArgs { Category = "STR_CAT_RECYCLE_BIN", Subcategory = "STR_CAT_RECYCLE_BIN" }).Response);
        // as the results export does: the items are taken once the query has finished (a Pending poll hands out a part)
        Assert.Equal(ResultItemType.FileResult, Run(results.GetItemTypeQuerySubcategoryItems, r => r.Response == EResponse.Pending).ItemType);
        var item = Assert.Single(results.GetQuerySubcategoryItemsByType<FileResultItem>().Items);
        Assert.Equal(new[] { _bin, "old.doc" }, new[] { item.Path, item.FileName });
    }
}
