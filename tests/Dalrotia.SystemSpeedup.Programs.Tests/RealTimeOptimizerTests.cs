using System;
using System.IO;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies;
using Microsoft.Practices.Unity;
using Xunit;

/// <summary>128, the real-time optimizer, as its Program's container joins it.</summary>
public class RealTimeOptimizerTests
{
    // Once the load drops back, the CPU and disk strategies lift the throttle they set.
    [Fact]
    public void Real_time_optimizer_lifts_its_throttle_when_the_load_drops()
    {
        using (var rto = new UnityContainer())
        {
            rto.RegisterType<IKnowledgeBase, KnowledgeBase>(new ContainerControlledLifetimeManager());
            rto.RegisterType<IStrategy, StrategyProcessPriorityChange>("StrategyProcessPriorityChange", new ContainerControlledLifetimeManager());
            rto.RegisterType(typeof(IStrategy), typeof(StrategyProcessPriorityChange).Assembly.GetType("Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies.StrategyIoPriorityChange"),
                "StrategyIoPriorityChange", new ContainerControlledLifetimeManager());
            var strategies = rto.ResolveAll<IStrategy>();
            var opt = rto.Resolve<IKnowledgeBase>().GetOptInfo();
            foreach (var load in new[] { 90f, 30f })
                foreach (var strategy in strategies)
                {
                    strategy.Execute(new ProcessPriorityChangeTrigger { CurrentCpuUsageTotal = load });
                    strategy.Execute(new IoPriorityChangeTrigger { CurrentHighestDiskUsage = load });
                }
            Assert.Null(opt.PriorityOpt);
            Assert.Null(opt.IoPriorityOpt);
            Assert.Equal(4, opt.OptCount);
        }
    }

    // Each interval sets a core's load from that interval's context switches alone: half idle gives 50, no switch at all
    // idle (0), switches with no idle slice busy (100).
    [Fact]
    public void Real_time_optimizer_cpu_load_follows_each_interval()
    {
        using (var rto = new UnityContainer())
        {
            rto.RegisterType<Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.ETW.IEventTracing, Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.ETW.EventTracing>(new ContainerControlledLifetimeManager());
            rto.RegisterType<IKnowledgeBase, KnowledgeBase>(new ContainerControlledLifetimeManager());
            rto.RegisterType<Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.SensorsInterfaces.ISensor, Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Sensors.CpuSensor>("CpuSensor", new ContainerControlledLifetimeManager());
            var sensor = rto.Resolve<Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.SensorsInterfaces.ISensor>("CpuSensor");
            var type = sensor.GetType();
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var switchEvent = type.GetNestedType("ContextSwitchEvent", System.Reflection.BindingFlags.NonPublic);
            var start = DateTime.Now;
            Func<float> interval = () =>
            {
                type.GetMethod("TimerElapsed", flags).Invoke(sensor, null);
                return rto.Resolve<IKnowledgeBase>().GetSysInfo().CpuUsageCurrentCores[0];
            };
            Action<int, int> cswitch = (pid, seconds) => // the ETW stand-in delivers none: added to core 0 as Kernel_CSwitch adds them
            {
                var evt = Activator.CreateInstance(switchEvent);
                switchEvent.GetField("OPid").SetValue(evt, pid);
                switchEvent.GetField("TimeStamp").SetValue(evt, start.AddSeconds(seconds));
                ((System.Collections.IList)((Array)type.GetField("_CSwitchEventsToFill", flags).GetValue(sensor)).GetValue(0)).Add(evt);
            };
            cswitch(0, 100);
            cswitch(42, 200);
            Assert.InRange(interval(), 49f, 51f);
            Assert.Equal(0f, interval());
            cswitch(42, 300);
            cswitch(43, 400);
            Assert.Equal(100f, interval());
        }
    }

    // A database whose main file is gone after a save moved it to the backup is read from the backup.
    [Fact]
    public void Real_time_optimizer_reads_its_saved_knowledge_from_the_backup()
    {
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "SystemSpeedup");
        var main = Path.Combine(dir, "RealTimeOptimizerDB2.dat");
        var backup = Path.Combine(dir, "RealTimeOptimizerDB2_Backup.dat");
        Directory.CreateDirectory(dir);
        var kept = new[] { main, backup };
        foreach (var file in kept)
            if (File.Exists(file)) File.Copy(file, file + ".kept", true);
        try
        {
            var name = "ssw-" + Guid.NewGuid().ToString("N") + ".exe";
            var kb = new KnowledgeBase();
            kb.GetSavedProcInfo(name).AddFlag(Flags.StartBoost);
            kb.SaveDBToFile();
            kb.SaveDBToFile(); // the first save's file becomes the backup
            File.Delete(main); // as a failed write leaves it
            Assert.True(new KnowledgeBase().GetSavedProcInfo(name).HasFlag(Flags.StartBoost));
        }
        finally
        {
            foreach (var file in kept)
            {
                File.Delete(file);
                if (File.Exists(file + ".kept")) File.Move(file + ".kept", file);
            }
        }
    }
}
