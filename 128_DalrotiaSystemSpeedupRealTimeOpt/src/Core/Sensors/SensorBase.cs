/*
 * Shared base for the sensors. The container injects the knowledge base and the event tracing
 * provider, and setting the provider hooks session init callbacks. Those callbacks make the
 * subclass subscribe its events and start the update timer, which then calls TimerElapsed
 * periodically. Subclasses report through TriggerSensor, and Dispose stops the timer and signals
 * _disposeEvent for their background work.
 */
using System;
using System.Threading;

using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.SensorsInterfaces;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.ETW;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Sensors
{
    public abstract class SensorBase : ISensor, IDisposable
    {
        /// <summary>
        ///     Periodic update.
        /// </summary>
        readonly Timer _updateTimer;

        /// <summary>
        /// Set once by Dispose; subclass threads and loops poll or wait on it to know when to stop.
        /// </summary>
        protected ManualResetEvent _disposeEvent = new ManualResetEvent(false);

        IKnowledgeBase _knowledgeBase;
        IEventTracing _etwProvider;

        // Loging
        protected PerformanceLog _log;

        protected virtual int UpdateTimerInterval => 1000;

        protected virtual int UpdateTimerStartInterval => 2000;

        /// <summary>
        /// Count of timer callbacks in progress, used to skip a tick while the previous one is
        /// still running.
        /// </summary>
        private long _busy;

        [Dependency]
        public IKnowledgeBase KnowledgeBase
        {
            get { return _knowledgeBase; }
            set
            {
                _knowledgeBase = value;
                // PerformanceLog.KnowledgeBase is static, so every sensor's log shares the
                // knowledge base assigned last.
                PerformanceLog.KnowledgeBase = value;
                OnKnowledgeBaseUpdated();
            }
        }

        [Dependency]
        public IEventTracing ETWProvider
        {
            get { return _etwProvider; }
            set
            {
                // Register events
                _etwProvider = value;

                // Register a Kernel Session init callback
                _etwProvider.OnKernelSessionInit += (s, e) =>
                {
                    // Each session's init runs its subclass hook and then sets the timer; when
                    // both sessions init, the second call restarts the schedule.
                    InitKernelSessionEvents();
                    InitUpdateTimer();
                };

                // Register a User Session init callback
                _etwProvider.OnUserSessionInit += (s, e) =>
                {
                    InitUserSessionEvents();
                    InitUpdateTimer();
                };
            }
        }

        public SensorBase()
        {
            _log = new PerformanceLog(GetType().Name);

            // The timer is created without a due time, so it stays idle until InitUpdateTimer sets
            // one.
            _updateTimer = new Timer(_ =>
                {
                    // Only the callback that raises the count from 0 to 1 runs TimerElapsed. An
                    // overlapping tick sees a higher count and only decrements, so it is skipped
                    // rather than queued.
                    if (Interlocked.Increment(ref _busy) == 1)
                    {
                        _log.StartLogTimer();
                        TimerElapsed();
                        _log.StopLogTimer();
                    }

                    Interlocked.Decrement(ref _busy);
                }
            );
        }

        protected virtual void OnKnowledgeBaseUpdated()
        {

        }

        void InitUpdateTimer()
        {
            // The first tick comes after UpdateTimerStartInterval, then one every
            // UpdateTimerInterval milliseconds.
            _updateTimer.Change(UpdateTimerStartInterval, UpdateTimerInterval);
        }

        public event EventHandler<ITriggerParameter> OnSensorTriggered;

        protected void TriggerSensor<T>(T trigger) where T : ITriggerParameter
        {
            // With no subscriber, the trigger is dropped.
            OnSensorTriggered?.Invoke(this, trigger);
        }

        protected abstract void InitKernelSessionEvents();
        protected abstract void InitUserSessionEvents();
        protected abstract void TimerElapsed();

        public virtual void Dispose()
        {
            _updateTimer.Dispose();
            _disposeEvent.Set();
        }
    }
}
