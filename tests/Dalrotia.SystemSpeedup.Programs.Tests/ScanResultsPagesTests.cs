/*
 * Each test gets its own temp folder, its own HKCU key and a Unity container from LicensedHost,
 * and Dispose removes all three afterwards. Scan registers an ICleanerBackend under the cleaner's
 * name that reports the given items, then runs ScannerCommand for that cleaner so that it writes
 * the rows. Subcategories and Items then ask the items service of the same cleaner for results and
 * poll every 20 ms until the answer is no longer Running. The tests make real files and registry
 * values first, because the item builders read size and time from disk and the items point at
 * those values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.DeviceOptimization.Command;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;
using Native = Dalrotia.Optimizer.Common.Native.ApiDeviceOptimization;
using HostModule = Dalrotia.SystemSpeedup.Core.Host.Services.Module;
using Module = Dalrotia.SystemSpeedup.Core.Host.Database.Module;

/// <summary>
/// A worker scan (123's scanner commands, as Program registers them over the host Module) writes its rows, and the
/// host's results pages (the items services) list them. The product's native scan engine is not here: a backend that
/// hands the scanner the items the engine would report for files, registry keys and a database made for the test.
/// </summary>
public class ScanResultsPagesTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own folder and its own
    /// registry key.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "ssr-" + Guid.NewGuid().ToString("N"));
    private readonly string _key = @"Software\ssr-" + Guid.NewGuid().ToString("N");
    private readonly UnityContainer _container;

    public ScanResultsPagesTests()
    {
        _container = LicensedHost(_dir);
    }

    /// <summary>The host as the programs join it: the database module over brain.sqlite in the folder, the host Module.</summary>
    internal static UnityContainer LicensedHost(string dir)
    {
        // The folder has to exist before the database module creates brain.sqlite in it.
        Directory.CreateDirectory(dir);
        var container = new UnityContainer();
        // A named singleton is used, so the instance resolved next is the one the container holds,
        // and it gets configured before Initialize.
        container.RegisterType<IModule, Module>(typeof(Module).FullName, new ContainerControlledLifetimeManager());
        var db = (Module)container.Resolve<IModule>(typeof(Module).FullName);
        // DatabaseName is set before Initialize, which opens the database at that path.
        db.DatabaseName = Path.Combine(dir, "brain.sqlite");
        db.Initialize();
        // The host Module is resolved from the same container, after the database module has
        // registered its types.
        container.Resolve<HostModule>().Initialize();
        // Registered after both modules are initialised, so this licence host takes the place of
        // any default ILicenseServiceHost registration already in the container.
        container.RegisterInstance<ILicenseServiceHost>(new Licensed()); // the tests begin behind the licence checks
        return container;
    }

    public void Dispose()
    {
        // Passing false means tests that never create the key still clean up without an exception.
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(_key, false);
        _container.Dispose();
        // An IOException while deleting the folder is swallowed, so cleanup cannot fail a test.
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }

    /// <summary>
    /// Every feature query answers Available and every other call gets an empty response; the event
    /// accessors discard handlers, so LicenseValidated never fires.
    /// </summary>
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

    /// <summary>Stands in for the native engine: reports the given items to the scanner.</summary>
    private class Engine : ICleanerBackend
    {
        /// <summary>
        /// The items are kept as given and reported in this order on every scan.
        /// </summary>
        private readonly ICleanerItem[] _items;
        public Engine(params ICleanerItem[] items) { _items = items; }
        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode)
        {
            // Each item goes to the scanner's callback on the calling thread, and 0 is returned
            // only after the last one.
            foreach (var item in _items) callback.OnNewItem(item);
            return 0;
        }
        public int CancelScan() => 0;
        public int StartRepair(string backupfile) => 0;
        public int RepairItem(ICleanerItem item) => 0;
        public int FinishRepair() => 0;
    }

    /// <summary>
    /// Writes size zero bytes and sets the UTC last-write time, so age-based settings see the file
    /// as old or new.
    /// </summary>
    private string NewFile(string name, int size, DateTime modified)
    {
        var file = Path.Combine(_dir, name);
        File.WriteAllBytes(file, new byte[size]);
        File.SetLastWriteTimeUtc(file, modified);
        return file;
    }

    /// <summary>
    /// The directory and the file name go into separate fields, and size and time are read from the
    /// file, so it must already exist; ModifiedTime is a UTC FILETIME value.
    /// </summary>
    private static ICleanerItem FileItem(string file, string subcategory) => new FileCleanerItem(new Native.JunkFileV1ScanItem
    {
        RuleCategory = "STR_CAT_TEMP", RuleSubcategory = subcategory, Checked = true, Warning = "", FilePath = Path.GetDirectoryName(file),
        FileName = Path.GetFileName(file), Size = new FileInfo(file).Length, ModifiedTime = File.GetLastWriteTimeUtc(file).ToFileTimeUtc(),
    });

    // 123 /<cleaner>scanner as Program runs it: the command registered by the cleaner's name, over the host Module's registrations.
    private void Scan(CleanerName cleaner, params ICleanerItem[] found)
    {
        // The backend is registered under the cleaner's name, e.g. "Junk", which is the name the
        // scanner resolves it by for this cleaner.
        _container.RegisterInstance<ICleanerBackend>(cleaner.ToString(), new Engine(found));
        // The command is registered as a singleton under "<cleaner>scanner", e.g. "Junkscanner",
        // and resolved straight back, so each call to Scan builds it over the current
        // registrations.
        var command = _container.RegisterType<IDeviceOptimizationCommand, ScannerCommand>(cleaner + "scanner", new ContainerControlledLifetimeManager())
            .Resolve<IDeviceOptimizationCommand>(cleaner + "scanner");
        // The cleaner is set before Execute, which gets the matching switch, e.g. "/Junkscanner".
        command.SetCleaner(cleaner);
        var console = Console.Out;
        // Console output is sent to a discarded writer during the scan and restored in finally,
        // even if Execute throws.
        Console.SetOut(new StringWriter());
        try { Assert.True(command.Execute(new[] { "/" + cleaner + "scanner" })); }
        finally { Console.SetOut(console); }
    }

    private static List<CleanerItemsSubcategoryData> Subcategories(ICleanerItemsServiceHost service)
    {
        // The query is started first, then polled; there is no time limit, so a service that stays
        // Running hangs the test.
        Assert.Equal(EResponse.Success, service.QueryCategoryResults().Response);
        CleanerItemsQueryCategoriesResultResponse result;
        while ((result = service.GetQueryCategoriesResult()).Response == EResponse.Running) Thread.Sleep(20);
        // The subcategories of every category are flattened into one list.
        return result.Data.SelectMany(c => c.Subcategories).ToList();
    }

    private static List<CleanerItemsSubcategoryItemData> Items(ICleanerItemsServiceHost service, string subcategory)
    {
        // The category is always STR_CAT_TEMP, the only category these tests give their items.
        Assert.Equal(EResponse.Success, service.QuerySubcategoryItems(new CleanerItemsQuerySubcategoryItemsArgs { Category = "STR_CAT_TEMP", Subcategory = subcategory }).Response);
        CleanerItemsQuerySubcategoriesResultResponse listed;
        while ((listed = service.GetQuerySubcategoriesResult()).Response == EResponse.Running) Thread.Sleep(20);
        return listed.Data;
    }

    [Fact] // junk, privacy and registry scans write their file, registry and database rows; the results pages list them by category with sizes
    public void Worker_scans_rows_reach_the_results_pages()
    {
        // A date 100 days back makes every file in this test old.
        var old = DateTime.UtcNow.AddDays(-100);
        var a = NewFile("a.tmp", 100, old);
        var b = NewFile("b.tmp", 50, old);
        var history = NewFile("index.dat", 30, old);
        var cookies = NewFile("cookies.sqlite", 4096, old);
        // The two values "Recent" and "Run" give the privacy and registry items real values to
        // point at.
        using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_key)) { key.SetValue("Recent", "x"); key.SetValue("Run", "x"); }
        // The items name the key by its full hive path.
        var hkcu = @"HKEY_CURRENT_USER\" + _key;

        // Two junk files: 100 + 50 bytes make one subcategory with 2 items and 150 bytes, all
        // checked.
        Scan(CleanerName.Junk, FileItem(a, "STR_SUB_JUNK"), FileItem(b, "STR_SUB_JUNK"));
        // One privacy scan reports a file, a registry value and a cookie database row, each in its
        // own subcategory.
        Scan(CleanerName.Privacy, FileItem(history, "STR_SUB_HISTORY"),
            new RegistryCleanerItem(new Native.PrivacyV1ScanItem { Content = 1, RuleCategory = "STR_CAT_TEMP", RuleSubcategory = "STR_SUB_MRU", Checked = true, Warning = "", Key = hkcu, Item = "Recent" }),
            new DatabaseCleanerItem(new Native.PrivacyV1ScanItem { Content = 2, RuleCategory = "STR_CAT_TEMP", RuleSubcategory = "STR_SUB_COOKIES", Checked = true, Warning = "",
                FileName = cookies, Query = "DELETE FROM cookies", Value = ".example.org", Flags = 2 }));
        Scan(CleanerName.Registry, new RegistryCleanerItem(new Native.RegistryV1ScanItem { RuleCategory = "STR_CAT_TEMP", RuleSubcategory = "STR_SUB_RUN", Checked = true, Warning = "", Key = hkcu, Item = "Run" }));

        var junk = Subcategories(_container.Resolve<ICleanerItemsServiceHost>(CleanerName.Junk.ToString()));
        var sub = Assert.Single(junk);
        Assert.Equal(new object[] { "STR_SUB_JUNK", 2L, 150L, 150L }, new object[] { sub.Caption, sub.ItemsCount, sub.ItemsSize, sub.ItemsCheckedSize });

        var privacy = _container.Resolve<ICleanerItemsServiceHost>(CleanerName.Privacy.ToString());
        // Cookies count the 4096 bytes of cookies.sqlite, history the 30 bytes of index.dat, and
        // the MRU registry value counts 0; the captions are sorted so the order of the service's
        // answer does not matter.
        Assert.Equal(new[] { "STR_SUB_COOKIES:1:4096", "STR_SUB_HISTORY:1:30", "STR_SUB_MRU:1:0" },
            Subcategories(privacy).Select(s => s.Caption + ":" + s.ItemsCount + ":" + s.ItemsSize).OrderBy(s => s));
        // A database item's Value comes back on its row in the results, here the cookie domain.
        Assert.Equal(".example.org", Assert.Single(Items(privacy, "STR_SUB_COOKIES")).Value);

        var registry = Subcategories(_container.Resolve<ICleanerItemsServiceHost>(CleanerName.Registry.ToString()));
        Assert.Equal("STR_SUB_RUN", Assert.Single(registry).Caption);
    }

    [Fact] // Settings > Exclusions: a cookie the user keeps (the page saves them as Cookie) is left out of a privacy scan's results
    public void Kept_cookie_is_left_out_of_the_privacy_results()
    {
        var exclusions = _container.Resolve<IExclusionListServiceHost>();
        // The current cookie list is kept so that finally can put it back.
        var kept = exclusions.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.Cookie }).List;
        exclusions.SetList(new SetExclusionListRequest(ExclusionType.Cookie, kept.Concat(new[] { ".kept.example" }).ToList()));
        // Builds cookie rows that differ only in their Value, all pointing at the same
        // cookies.sqlite path in the test folder.
        ICleanerItem Cookie(string value) => new DatabaseCleanerItem(new Native.PrivacyV1ScanItem { Content = 2, RuleCategory = "STR_CAT_TEMP",
            RuleSubcategory = "STR_SUB_COOKIES", Checked = true, Warning = "", FileName = Path.Combine(_dir, "cookies.sqlite"), Query = "DELETE FROM cookies", Value = value, Flags = 2 });
        try
        {
            Scan(CleanerName.Privacy, Cookie(".kept.example"), Cookie(".other.example"));
            // Of the two cookies scanned, only the one not on the list reaches the results.
            Assert.Equal(".other.example", Assert.Single(Items(_container.Resolve<ICleanerItemsServiceHost>(CleanerName.Privacy.ToString()), "STR_SUB_COOKIES")).Value);
        }
        finally
        {
            // The saved list is written back even if the assertion failed.
            exclusions.SetList(new SetExclusionListRequest(ExclusionType.Cookie, kept));
        }
    }

    [Fact] // "skip items created within" (Scanner settings): the results pages list the old file of a scan, not the new one
    public void Skip_created_within_leaves_new_files_out_of_the_results_pages()
    {
        // The old file is 40 days old with 10 bytes and the new file is from now with 20 bytes;
        // both are scanned before the setting exists.
        Scan(CleanerName.Junk, FileItem(NewFile("old.tmp", 10, DateTime.UtcNow.AddDays(-40)), "STR_SUB_JUNK"), FileItem(NewFile("new.tmp", 20, DateTime.UtcNow), "STR_SUB_JUNK"));
        var settings = _container.Resolve<ISettingsServiceHost>();
        // The setting is written after the scan, so the 30-day window has to be applied when the
        // results are queried.
        settings.SetValue(new SettingsSetArgs { Section = "Scanner", Key = "SkipCreatedWithin", Value = "30" });
        settings.SetValue(new SettingsSetArgs { Section = "Scanner", Key = "SkipCreatedWithinEnabled", Value = "1" });
        try
        {
            var junk = _container.Resolve<ICleanerItemsServiceHost>(CleanerName.Junk.ToString());
            // Only the 40-day-old file is left: 1 item with 10 bytes.
            Assert.Equal(new object[] { 1L, 10L }, Subcategories(junk).Select(s => new object[] { s.ItemsCount, s.ItemsSize }).Single());
            Assert.Equal("old.tmp", Assert.Single(Items(junk, "STR_SUB_JUNK")).Name);
        }
        finally
        {
            // The two values are removed from the HKLM Scanner key; `key?` covers a key that does
            // not exist, and false ignores a missing value.
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Speedup\Scanner", true))
                foreach (var name in new[] { "SkipCreatedWithinEnabled", "SkipCreatedWithin" }) key?.DeleteValue(name, false);
        }
    }
}
