/*
 * Periodically asks its OnCheck subscriber for a catalogue of installed software and publishes the
 * answer as an InstalledAppsReporterEventArgs. Scheduling is left to Timing, which calls Check
 * when a run is due.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    class InstalledAppsReporter
    {
        private Timing _timing;

        public event EventHandler<AnalyzerEventArgs> OnReporterEvent;
        public event Func<Dictionary<string, string>> OnCheck;

        public void Start()
        {
            Log.Add("InstalledAppsReporter starting");
            // The Timing is created only once, so repeated Start calls while running add no extra
            // schedules. Stop disposes it and clears the field so a later Start can create a new
            // one.
            if (_timing == null)
            {
                _timing = new Timing(Check);
            }
        }

        public void Stop()
        {
            if (_timing != null)
            {
                _timing.Dispose();
                _timing = null;
            }
        }

        private void Check()
        {
            Log.Add("InstalledAppsReporter check");
            // With several OnCheck subscribers only the last one's return value is used. A null
            // result, or no subscriber at all, sends nothing.
            var appCat = OnCheck?.Invoke();
            if (appCat == null)
            {
                return;
            }
            Log.Add("InstalledAppsReporter send");
            OnReporterEvent?.Invoke(this, new InstalledAppsReporterEventArgs
            {
                AppCatalog = appCat
            });
        }
    }
}
