/*
 * Runs a strategy on a trigger parameter and wraps each run in timing and activity logging. It
 * also gives subclasses the optimization objects they act on. The public Execute filters the
 * trigger by type T and calls the subclass's typed Execute, whose result says whether anything
 * changed. Unity injects Container, and its setter resolves every collaborator, so the protected
 * properties stay null until that injection has happened.
 */
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization;
using Microsoft.Practices.Unity;
using System;
using System.Threading;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies
{
  public abstract class StrategyBase<T> : IStrategy, IDisposable where T : ITriggerParameter
  {
    /// <summary>
    /// Static fields of a generic class exist once per constructed type, so every strategy with the
    /// same T shares this event; once Dispose sets it, nothing here resets it.
    /// </summary>
    protected static ManualResetEvent _disposeEvent = new ManualResetEvent(false);
    private IUnityContainer _container;
    protected PerformanceLog _log;

    /// <summary>
    /// Returns true when the strategy changed something; false makes the wrapper invalidate this
    /// run's activity log entry.
    /// </summary>
    protected abstract bool Execute(T tp);

    [Dependency]
    public IUnityContainer Container
    {
      get
      {
        return this._container;
      }
      // The setter both stores the container and resolves every collaborator, so assigning a new
      // container re-resolves them all.
      set
      {
        this._container = value;
        this.KnowledgeBase = this._container.Resolve<IKnowledgeBase>();
        this.ProcessPriorityOptimization = this._container.Resolve<Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization.ProcessPriorityOptimization>();
        this.IoPriorityOptimization = this._container.Resolve<Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization.IoPriorityOptimization>();
        this.ProcessorAffinityOptimization = this._container.Resolve<Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization.ProcessorAffinityOptimization>();
        this.WorkingSetOptimization = this._container.Resolve<Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization.WorkingSetOptimization>();
        this.ComputerInfoWrapper = this._container.Resolve<ComputerInfoWrapper>();
        this.StrategyHelper = this._container.Resolve<StrategyHelper>();
      }
    }

    protected IKnowledgeBase KnowledgeBase { get; set; }

    protected Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization.IoPriorityOptimization IoPriorityOptimization { get; set; }

    protected Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization.ProcessorAffinityOptimization ProcessorAffinityOptimization { get; set; }

    protected Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization.ProcessPriorityOptimization ProcessPriorityOptimization { get; set; }

    protected Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization.WorkingSetOptimization WorkingSetOptimization { get; set; }

    protected ComputerInfoWrapper ComputerInfoWrapper { get; set; }

    protected StrategyHelper StrategyHelper { get; set; }

    public StrategyBase()
    {
      // Fixed at construction from the runtime type, so each subclass is checked under its own
      // type, not StrategyBase.
      this.IsEnabled = Helper.IsTypeEnabled(this.GetType());
      this._log = new PerformanceLog(this.GetType().Name);
    }

    public void Execute(ITriggerParameter tp)
    {
      // A parameter of another type, or null, returns without logging or timing anything.
      if (!(tp is T tp1))
        return;
      this._log.LogEvent();
      this._log.StartLogTimer();
      IActivityLogEntry activityLogEntry = ActivityLog.LogStrategy(this.GetType());
      // LogStrategy may return null, in which case a false result is simply not recorded.
      if (!this.Execute(tp1) && activityLogEntry != null)
        activityLogEntry.Invalidate();
      this._log.StopLogTimer();
    }

    public bool IsEnabled { get; }

    /// <summary>
    /// Signals the event shared by all strategies with the same T, not just this instance.
    /// </summary>
    public void Dispose() => StrategyBase<T>._disposeEvent.Set();
  }
}
