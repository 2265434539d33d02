extern alias maintenance;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.DeviceOptimization.Command;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;
using HostModule = Dalrotia.SystemSpeedup.Core.Host.Services.Module;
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
        _container.Dispose();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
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
}
