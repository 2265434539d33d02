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
