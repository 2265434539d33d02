extern alias maintenance;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.DeviceOptimization;
using Dalrotia.SystemSpeedup.Core.DeviceOptimization.Command;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.ETW;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Sensors;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.SensorsInterfaces;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;
using HostModule = Dalrotia.SystemSpeedup.Core.Host.Services.Module;
using ClientModule = Dalrotia.SystemSpeedup.Core.Client.Services.Module;
using Module = Dalrotia.SystemSpeedup.Core.Host.Database.Module;
using MaintenanceUtils = maintenance::Dalrotia.SystemSpeedup.Maintenance.Utils;
using SecondsSinceLastScanTask = maintenance::Dalrotia.SystemSpeedup.Maintenance.Tasks.UpdateSecondsSinceLastScanTask;

/// <summary>
/// The jobs behind the programs' switches (each program stops at its signature self-check under Mono), joined as
/// the programs join them: the host modules in a Unity container, brain.sqlite in a temp folder.
/// </summary>
public class WorkerJobsTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "ssw-" + Guid.NewGuid().ToString("N"));
    private readonly UnityContainer _container = new UnityContainer();

    public WorkerJobsTests()
    {
        Directory.CreateDirectory(_dir);
        _container.RegisterType<IModule, Module>(typeof(Module).FullName, new ContainerControlledLifetimeManager());
        var db = (Module)_container.Resolve<IModule>(typeof(Module).FullName);
        db.DatabaseName = Path.Combine(_dir, "brain.sqlite");
        db.Initialize();
    }

    public void Dispose()
    {
        if (Directory.Exists(Junk)) Directory.Delete(Junk, true);
        _container.Dispose();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }

    /// <summary>Holds the recycle bin's repair until Gate opens (then deletes the item's file), so a cancel lands mid-repair.</summary>
    private class FileDeletingBackend : ICleanerBackend
    {
        public readonly ManualResetEventSlim Started = new ManualResetEventSlim(), Gate = new ManualResetEventSlim(true);
        public int RepairItem(ICleanerItem item)
        {
            Started.Set();
            Gate.Wait(20000);
            File.Delete(((ICleanerFileItem)item).FullFileName);
            return 0;
        }
        public int ScanForItems(ICleanerScanCallback callback, int sessionId, MasterScannerMode mode) => 0;
        public int CancelScan() => 0;
        public int StartRepair(string backupfile) => 0;
        public int FinishRepair() => 0;
    }

    /// <summary>The ACP licence source without an ACP service here: no licences, at once (the real one first waits 20 s for ACP
    /// whenever the machine-wide licence store in the registry is empty, e.g. on a fresh machine or after another test cleared it).</summary>
    private class NoLicenses : ILicenseProviderBackend
    {
        public int GetLicenseData(ref LicenseStoreBackendData licenseData) => (int)LicenseStoreBackendFetchResult.FetchResultNoLicenses;
        public int GetUserData(ref LicenseStoreBackendData licenseData) => (int)LicenseStoreBackendFetchResult.FetchResultNoLicenses;
    }

    private Cleaner _cleaner;
    // A recycle bin at the file system's root, as the recycle bin backend only deletes inside one.
    private readonly string Junk = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "$Recycle.Bin", "ssw-" + Guid.NewGuid().ToString("N"));

    // 123 /cleaner as Program registers it (the host Module's cleaner backends), over scan results (checked recycle bin files) in
    // brain.sqlite. The worker's Cleaner is kept as one instance here only so the test can wait until its repair thread is done.
    private IDeviceOptimizationCommand Cleaner(FileDeletingBackend gated, int files)
    {
        _container.Resolve<HostModule>().Initialize();
        _container.RegisterInstance<ILicenseProviderBackend>(new NoLicenses());
        if (gated != null) _container.RegisterInstance<ICleanerBackend>("Recycle", gated);
        Directory.CreateDirectory(Junk);
        _container.Resolve<IDatabaseService>().BulkInsert("CleanerFileItems", Enumerable.Range(0, files).Select(i =>
        {
            File.WriteAllText(Path.Combine(Junk, i + ".tmp"), new string('x', 100));
            return new System.Collections.Generic.Dictionary<string, string> { { "Backend", "Recycle" }, { "RuleCategory", "STR_CAT_RECYCLE_BIN" },
                { "RuleSubcategory", "STR_CAT_RECYCLE_BIN" }, { "RuleChecked", "1" }, { "UserChecked", "1" }, { "Path", Junk }, { "FileName", i + ".tmp" },
                { "FileSize", "100" }, { "Attributes", "0" }, { "ItemsCount", "1" }, { "Warning", "" }, { "EntryKey", Path.Combine(Junk, i + ".tmp") } };
        }).ToList());
        _cleaner = _container.RegisterType<Cleaner>(new ContainerControlledLifetimeManager()).Resolve<Cleaner>();
        return _container.RegisterType<IDeviceOptimizationCommand, CleanerCommand>("cleaner", new ContainerControlledLifetimeManager())
            .Resolve<IDeviceOptimizationCommand>("cleaner");
    }

    private bool RepairIs(bool running)
    {
        for (var i = 0; i < 400 && (_cleaner.GetStatus().Response != EResponse.Repair_Idle) != running; i++) Thread.Sleep(50);
        return (_cleaner.GetStatus().Response != EResponse.Repair_Idle) == running;
    }

    // The recycle bin backend (registered by the host Module) deletes the checked items.
    // Progress goes to stdout as "checked items,checked size,repaired items,repaired size" lines; the command polls while the
    // status reads Busy (the worker's Repair_Running), so the repair is over when Execute returns.
    [Fact]
    public void Worker_cleaner_removes_checked_temp_files_and_writes_csv_progress_to_stdout()
    {
        var command = Cleaner(null, 3);
        Assert.IsType<RecycleBinCleanerBackend>(_container.Resolve<ICleanerBackend>("Recycle")); // as /scanrecyclebin resolves it
        var stdout = new StringWriter();
        var console = Console.Out;
        Console.SetOut(stdout);
        try { Assert.True(command.Execute(new[] { "/cleaner" })); }
        finally { Console.SetOut(console); }

        Assert.Equal(EResponse.Repair_Idle, _cleaner.GetStatus().Response);
        Assert.Empty(Directory.GetFiles(Junk));
        Assert.Matches(@"^\d+,\d+,\d+,\d+$", stdout.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Last());
        var status = _cleaner.GetStatus();
        Assert.Equal("3,300,3,300", string.Join(",", status.CheckedRepairItems, status.CheckedRepairSize, status.TotalRepairedItems, status.TotalRepairedSize));
    }

    // 123: a line on stdin makes Program call Cancel on the running command; the item being repaired finishes, the rest stay.
    [Fact]
    public void Worker_cleaner_stops_when_cancelled()
    {
        var backend = new FileDeletingBackend();
        backend.Gate.Reset();
        var command = Cleaner(backend, 3);
        var run = Task.Run(() => command.Execute(new[] { "/cleaner" }));
        Assert.True(backend.Started.Wait(20000) && RepairIs(running: true));
        command.Cancel();
        backend.Gate.Set();
        Assert.True(run.Wait(20000) && RepairIs(running: false));
        Assert.Equal(2, Directory.GetFiles(Junk).Length);
    }

    // 127's Module as the UI loads it: every proxy it registers resolves, and the host (095's Module in this container) holds
    // a registration under the service type and name that the proxy asks for in CreateService (HostConnectionService resolves it).
    [Fact]
    public void Client_module_proxies_resolve_and_reach_their_host_services()
    {
        _container.Resolve<HostModule>().Initialize();
        using (var ui = new UnityContainer())
        {
            ui.RegisterType<IModule, ClientModule>(typeof(ClientModule).FullName, new ContainerControlledLifetimeManager());
            ui.Resolve<IModule>(typeof(ClientModule).FullName).Initialize();
            object Get(object proxy, string name) => typeof(ClientBaseService).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            var proxies = ui.Registrations.Where(r => r.RegisteredType.Name.EndsWith("ServiceClient") && r.RegisteredType != typeof(IConnectionServiceClient))
                .Select(r => ui.Resolve(r.RegisteredType, r.Name)).Cast<ClientBaseService>()
                .Select(p => new { Proxy = p.GetType().Name, Type = (Type)Get(p, "HostServiceType"), Name = (string)Get(p, "HostServiceRegistrationName") }).ToList();
            // Proxies whose host service is still open on the host side (none: the repair proxies reach the repair registered under their cleaner's name).
            var open = new string[0];
            Assert.True(proxies.Count > 40);
            Assert.Empty(proxies.Where(p => _container.Registrations.Any(r => r.RegisteredType == p.Type) && !_container.IsRegistered(p.Type, p.Name))
                .Select(p => p.Proxy).Except(open));
        }
    }

    // 085 -minutelytasktrigger: the maintenance container (Utils.InitContainer) counts the minutes since the last scan.
    [Fact]
    public void Maintenance_minutely_trigger_adds_a_minute_since_the_last_scan()
    {
        MaintenanceUtils.InitContainer(_container);
        SecondsSinceLastScanTask.MinutelyTrigger(_container);
        SecondsSinceLastScanTask.MinutelyTrigger(_container);
        Assert.True(DbAccessHelper.ReadLongValue(_container.Resolve<IDatabaseService>(), "CleanerStatistics", StatisticsServiceKey.SecondsSinceLastScan, out var seconds));
        Assert.Equal(120, seconds);
    }

    // 128: the affinity follows the CPU load: a light load keeps a few cores, a full load allows them all.
    [Fact]
    public void Real_time_optimizer_affinity_widens_with_cpu_load()
    {
        var all = (1L << Environment.ProcessorCount) - 1;
        Processors.UpdateCpuUsage(1f);
        var light = Processors.GetAffinity().ToInt64();
        Processors.UpdateCpuUsage(100f);
        Assert.Equal(all, Processors.GetAffinity().ToInt64());
        Assert.True(light != 0 && (light & ~all) == 0 && (Environment.ProcessorCount == 1 || light != all));
    }

    // 128 as Program joins it (its InitContainer's registrations that the lists go through): the sensor reading the lists loads them
    private static IKnowledgeBase Optimizer(UnityContainer rto)
    {
        rto.RegisterType<IEventTracing, EventTracing>(new ContainerControlledLifetimeManager());
        rto.RegisterType<IKnowledgeBase, KnowledgeBase>(new ContainerControlledLifetimeManager());
        rto.RegisterType<IRegistryBackend, RegistryBackend>(new ContainerControlledLifetimeManager());
        rto.RegisterType<ISensor, UserInputSensor>("UserInputSensor", new ContainerControlledLifetimeManager()).Resolve<ISensor>("UserInputSensor");
        return rto.Resolve<IKnowledgeBase>();
    }

    private IRealTimeOptimizerServiceHost RtoHost()
    {
        _container.Resolve<HostModule>().Initialize();
        return _container.Resolve<IRealTimeOptimizerServiceHost>();
    }

    private static void AddToList(IRealTimeOptimizerServiceHost host, RealTimeOptimizerSettingsLists list, string name) => // with an icon: the shell's are not here
        host.AddProcessesToSpecialListWithIcons(new RealTimeOptimizerSettingsAddProcessesToListWithIconsArgs { ListName = list, Processes = new List<RealTimeOptimizerSettingsListItem> { new RealTimeOptimizerSettingsListItem(name, new byte[1]) } });

    private static void RemoveFromList(IRealTimeOptimizerServiceHost host, RealTimeOptimizerSettingsLists list, params string[] names) =>
        host.RemoveProcessesFromSpecialList(new RealTimeOptimizerSettingsRemoveProcessesFromListArgs { ListName = list, Processes = names.ToList() });

    // A running process of that name, as the process sensor adds a started one to the knowledge base.
    private static ProcInfo Running(IKnowledgeBase kb, string name)
    {
        var pid = System.Diagnostics.Process.GetCurrentProcess().Id;
        kb.AddProcInfo(new ProcInfo { ProcessName = name, ProcessId = pid });
        return kb.GetProcInfo(pid);
    }

    // 128 as Program joins it: a process the settings side adds to the host's exclude and always-boost lists is in the optimizer's lists
    [Fact]
    public void Real_time_optimizer_reads_the_users_process_lists()
    {
        var host = RtoHost();
        var name = "ssw-" + Guid.NewGuid().ToString("N") + ".exe";
        var lists = new[] { RealTimeOptimizerSettingsLists.UserExcludeList, RealTimeOptimizerSettingsLists.AlwaysBoostList };
        foreach (var list in lists)
            AddToList(host, list, name);
        using (var rto = new UnityContainer())
            try
            {
                var flags = Optimizer(rto).GetRegistryFlagsLists();
                Assert.Contains(name, flags[Flags.Exclude]);
                Assert.Contains(name, flags[Flags.AlwaysBoost]);
                // added while it runs: the watcher of …\RTO\ takes up its list subkeys
                AddToList(host, lists[0], "late-" + name);
                Assert.True(SpinWait.SpinUntil(() => flags[Flags.Exclude].Contains("late-" + name), 30000));
            }
            finally
            {
                foreach (var list in lists)
                    RemoveFromList(host, list, name, "late-" + name);
            }
    }

    // 128: a running process put on the always-throttle list carries that list's flag and is not excluded (which every strategy skips)
    [Fact]
    public void Real_time_optimizer_throttles_a_process_on_the_always_throttle_list()
    {
        var host = RtoHost();
        var name = "ssw-" + Guid.NewGuid().ToString("N") + ".exe";
        using (var rto = new UnityContainer())
            try
            {
                var proc = Running(Optimizer(rto), name);
                AddToList(host, RealTimeOptimizerSettingsLists.AlwaysThrottleList, name);
                Assert.True(SpinWait.SpinUntil(() => proc.HasFlag(Flags.AlwaysThrottle), 30000));
                Assert.False(proc.HasFlag(Flags.Exclude));
            }
            finally { RemoveFromList(host, RealTimeOptimizerSettingsLists.AlwaysThrottleList, name); }
    }

    // 128: a running process moved from one list to another in one reload carries only the new list's flag, and none once on no list
    [Fact]
    public void Real_time_optimizer_moves_a_process_between_the_users_lists()
    {
        var host = RtoHost();
        var name = "ssw-" + Guid.NewGuid().ToString("N") + ".exe";
        using (var rto = new UnityContainer())
            try
            {
                var proc = Running(Optimizer(rto), name);
                AddToList(host, RealTimeOptimizerSettingsLists.BoostNoThrottleList, name);
                Assert.True(SpinWait.SpinUntil(() => proc.Flags == Flags.BoostNoThrottle, 30000));
                // just after a reload, so the watcher's next look (a second on) takes up both changes at once
                AddToList(host, RealTimeOptimizerSettingsLists.UserExcludeList, name);
                RemoveFromList(host, RealTimeOptimizerSettingsLists.BoostNoThrottleList, name);
                Assert.True(SpinWait.SpinUntil(() => proc.Flags == Flags.Exclude, 30000), proc.Flags.ToString());
                RemoveFromList(host, RealTimeOptimizerSettingsLists.UserExcludeList, name);
                Assert.True(SpinWait.SpinUntil(() => proc.Flags == Flags.None, 30000), proc.Flags.ToString());
            }
            finally
            {
                RemoveFromList(host, RealTimeOptimizerSettingsLists.BoostNoThrottleList, name);
                RemoveFromList(host, RealTimeOptimizerSettingsLists.UserExcludeList, name);
            }
    }
}
