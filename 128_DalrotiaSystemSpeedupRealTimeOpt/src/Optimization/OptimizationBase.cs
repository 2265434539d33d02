using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Optimization
{
    /// <summary>
    /// Common wrapper for all optimizations. It gates execution on configuration, checks the
    /// parameter type, and times and logs each run.
    /// </summary>
    public abstract class OptimizationBase<T> : IOptimization
    {
        private readonly bool _isEnabled;
        private PerformanceLog _log;

        protected abstract bool Execute(ProcInfo procInfo, T param);

        public OptimizationBase()
        {
            _log = new PerformanceLog(GetType().Name);
            // Enablement is read once at construction, so later configuration changes do not
            // affect an existing instance.
            _isEnabled = (!Constants.DoNotOptimize && Helper.IsTypeEnabled(this.GetType()) );
        }

        /// <summary>
        /// Executes the optimization. This operation will log performance of this optimization and activity.
        /// </summary>
        /// <param name="procInfo">The process we do the optimization for.</param>
        /// <param name="param">Optimization parameters.</param>
        /// <returns>True if the optimization was successful.</returns>
        public bool Execute(ProcInfo procInfo, object param)
        {
            if (!_isEnabled)
                return false;

            // A parameter of the wrong type, including null, is ignored and returns false instead
            // of throwing.
            if ((param is T))
            {
                T pr = (T)param;

                _log.LogEvent();
                _log.StartLogTimer();

                bool res = Execute(procInfo, pr);

                if (res)
                    ActivityLog.LogOptimization<T>(GetType(), procInfo, pr);

                _log.StopLogTimer();
                return res;
            }

            return false;
        }
    }
}
