/*
 * Routes sensor triggers to the enabled strategies. Setting Container subscribes this object to
 * every ISensor the container resolves and gathers the enabled IStrategy instances. Each trigger
 * is logged and counted in a PerformanceLog for its sensor type, then every strategy runs with the
 * trigger parameter inside a named task, and the whole run is timed. UnsubFromSensors detaches the
 * handler again.
 */
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.SensorsInterfaces;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.Utilities;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.DecisionMaker;
using Dalrotia.SystemSpeedup.RealTimeOptimizer.Strategies;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.RealTimeOptimizer.Core.DecisionMaker
{
    public class DecisionMaker : IDecisionMaker
    {
        private IUnityContainer _container;
        private Dictionary<string, PerformanceLog> _logTrigger;

        [Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                // The field must be set first because both calls below resolve through it.
                _container = value;
                SubToSensors();
                AddStrategies();
            }
        }

        private readonly List<IStrategy> _allStrategies = new List<IStrategy>();

        public DecisionMaker()
        {
        }

        private void AddStrategies()
        {
            // Appends, so each assignment of Container adds the strategies that are enabled at
            // that moment.
            _allStrategies.AddRange(_container.ResolveAll<IStrategy>().Where(s => s.IsEnabled));
        }

        private void OnSensorTriggered(object sender, ITriggerParameter tp)
        {
            ActivityLog.LogTrigger(tp.GetType());

            // Keyed by the sender's short type name, matching the keys built in SubToSensors.
            var log = _logTrigger[sender.GetType().Name];
            log.LogEvent();

            TaskFactory.Start("DecisionMakerTriggered " + sender.GetType().Name + " -> " + tp.GetType().Name, () =>
            {
                // One timer wraps all strategies, so it measures the full run for this trigger.
                log.StartLogTimer();
                _allStrategies.ForEach(a => a.Execute(tp));
                log.StopLogTimer();
            });
        }

        private void SubToSensors()
        {
            // ToDictionary throws ArgumentException if two resolved sensors share a type name.
            _logTrigger = _container.ResolveAll<ISensor>().ToDictionary(s => s.GetType().Name, s => new PerformanceLog("Trigger_" + s.GetType().Name));

            _container.ResolveAll<ISensor>().ForEach(s =>
            {
                s.OnSensorTriggered += OnSensorTriggered;
            });
        }

        public void UnsubFromSensors()
        {
            _container.ResolveAll<ISensor>().ForEach(s =>
            {
                // Removing a handler that is not attached to a sensor leaves that sensor
                // unchanged.
                s.OnSensorTriggered -= OnSensorTriggered;
            });
        }
    }
}
