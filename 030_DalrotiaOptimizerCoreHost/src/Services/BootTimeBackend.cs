/*
 * Measures how long the machine took to settle after boot and reports it once per process through
 * the BootTimeReady event. Only the first Run in the process proceeds. It takes the host process
 * start time and saves it in BootTimeHelper.ServiceStartTime, and on a new boot also in the
 * registry. Then, on Vista or later, it waits for idle and computes the boot time in a callback.
 * That callback reads and clears boot optimizer registry flags, stores the result in static
 * _bootTime and raises the event; later Run calls and a zero measurement raise it at once with
 * every flag false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Services.Startup;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class BootTimeBackend : HostBaseService, IBootTimeBackend
    {
        /// <summary>
        /// Injected by Unity; if it is left null, NotifyFeatureUsed sends nothing.
        /// </summary>
        [Dependency]
        public IMixpanelServiceHost MixpanelService { get; set; }

        #region IBootTimeBackend implementation
        /// <summary>
        /// Static, so every instance shares it; it stays 0 until a measurement returns a nonzero
        /// value, and GetBootTimeInSec returns it as is.
        /// </summary>
        private static uint _bootTime = 0;
        private static readonly object SynchInstance = new object();
        /// <summary>
        /// Static flag guarded by SynchInstance; the first Run in the process clears it, so
        /// measurement starts at most once per process.
        /// </summary>
        private static bool _firstInstance = true;

        private readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, RootKeyNames.BootOptimizer);

        private BootTimeReadyEventHandler mBootTimeReady;
        /// <summary>
        /// The accessors change the delegate without a lock: each loop reads the current list,
        /// builds the combined or reduced one, and retries if another thread swapped the field
        /// between the read and CompareExchange.
        /// </summary>
        public event BootTimeReadyEventHandler BootTimeReady
        {
            add
            {
                BootTimeReadyEventHandler handler = mBootTimeReady;
                BootTimeReadyEventHandler handler2;
                do
                {
                    handler2 = handler;
                    BootTimeReadyEventHandler value2 = (BootTimeReadyEventHandler)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref mBootTimeReady, value2, handler2);
                }
                while ((object)handler != handler2);
            }
            remove
            {
                BootTimeReadyEventHandler handler = mBootTimeReady;
                BootTimeReadyEventHandler handler2;
                do
                {
                    handler2 = handler;
                    BootTimeReadyEventHandler value2 = (BootTimeReadyEventHandler)Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref mBootTimeReady, value2, handler2);
                }
                while ((object)handler != handler2);
            }
        }

        /// <summary>
        /// The flag is cleared before measuring, so a second Run arriving while the first still
        /// waits for idle also gets the immediate all-false notification rather than the measured
        /// result.
        /// </summary>
        public void Run()
        {
            lock (SynchInstance)
            {
                if (_firstInstance)
                {
                    _firstInstance = false;
                }
                else
                {
                    //Notify immediately
                    if (mBootTimeReady != null)
                    {
                        mBootTimeReady(this, new BootTimeReadyEventArgs { Notify = false, Optimized = false, UltraOptimized = false });
                    }

                    return;
                }
            }

            {
                // get service start time and set it as driver start time to ensure that we skip the first second of idle measurement due to this part of service start that's common for both optimizer's and windows service start
                var serviceStartTime = GetOptimizerHostServiceStartTime();

                BootTimeHelper.ServiceStartTime = serviceStartTime;

                // storing current boot time outside of executed code in case that invoking BootTimeReady triggers additional invokation of Boot Optimizer
                UpdateServiceAutoStartTime(serviceStartTime);
                // Called directly with a null event argument, which OnSystemReady does not read.
                this.OnSystemReady(this, null);
            }
        }

        /// <summary>
        /// Returns without measuring before Vista, so there BootTimeReady is never raised from this
        /// path and _bootTime stays 0.
        /// </summary>
        private void OnSystemReady(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            if (!GlobalFunctions.IsVistaOrHigher())
            {
                return;
            }

            this.AddBootTime();

            // Independent of the measurement, which finishes later in the idle callback; a
            // scheduled startup entry only produces a usage event.
            if (ScheduledStartup.AnyEntries())
            {
                this.NotifyFeatureUsed(FeatureUsedFeature.ScheduledStartupOptimization);
            }
        }

        private void AddBootTime()
        {
            // waiting for 300s to ensure that CPU idle time measurement would come to the stable (linear) portion of the measurement
            BootTimeHelper.ExecuteOnIdle(delegate(uint elapsedSeconds)
            {
                Log.Info(LogModule.CleanerModule, string.Format("Waited for idle {0} sec.", elapsedSeconds));

                uint bootTime = BootTimeHelper.CalcBootTime(elapsedSeconds);

                Log.Info(LogModule.CleanerModule, "Boot time = " + bootTime);

                //add 1s to boot time we are adding here to take into account that Idle process is preempted by other processes 1s after service start
                BootTimeHelper.ServiceStartTime = BootTimeHelper.ServiceStartTime.AddSeconds(1);

                // 0 is reported only if library thread wait for ExecuteOnIdle function timed-out. in case of mass-storage driver controller / AHCI mismatch, the CPU availability measurement may still be in initial phase
                if (bootTime == 0)
                {
                    //Notify immediately
                    if (mBootTimeReady != null)
                    {
                        mBootTimeReady(this, new BootTimeReadyEventArgs { Notify = false, Optimized = false, UltraOptimized = false });
                    }
                    return;
                }

                // Reads -1 when the value is missing, which leaves ultraOptimized false.
                int restartsLeft = RegistryHelper.ReadInteger(_bootOptimizerRegKey, RegValueNames.RestartsLeft, -1);

                bool ultraOptimized = restartsLeft == 0;
                // Only the value 0 counts; the value is deleted once used, so the next boot reads
                // -1 unless it is written again.
                if (ultraOptimized)
                {
                    // remove only if used. otherwise the reg value will be created with even if _ulOptimalI_CrtOptimized is unknown because of boot time measurement failure.
                    RegistryHelper.DeleteValue(_bootOptimizerRegKey, RegValueNames.RestartsLeft);
                }

                // Consumed once: read as 1, then deleted, so the next boot reports false unless it
                // is written again.
                bool oscOptimized = RegistryHelper.ReadInteger(_bootOptimizerRegKey, "Optimized", 0) == 1;
                if (oscOptimized)
                {
                    RegistryHelper.DeleteValue(_bootOptimizerRegKey, "Optimized");
                }

                // Either flag marks the boot as optimized, while UltraOptimized comes from the
                // restart count alone.
                bool optimized = oscOptimized ? true : ultraOptimized;

                // Stored only after the zero check, so a timed-out measurement keeps the previous
                // value.
                _bootTime = bootTime;

                if (mBootTimeReady != null)
                {
                    // Notify is true for restartsLeft 0 or a missing value (-1) and false for any
                    // positive count; for example, 2 gives Notify = false.
                    mBootTimeReady(this, new BootTimeReadyEventArgs { Notify = restartsLeft <= 0, Optimized = optimized, UltraOptimized = ultraOptimized });
                }

            }, 300);
        }

        /// <summary>
        /// Writes the start time as Unix milliseconds only when the system boot in the event log is
        /// later than the stored value, so it is written once per boot. A missing value reads as 0,
        /// the Unix epoch, which any boot event is later than.
        /// </summary>
        private void UpdateServiceAutoStartTime(DateTime dt)
        {
            var prefsKeyPath = Path.Combine(GlobalDefinitions.OptimizerRegKey, RootKeyNames.General);

            var itemValue = RegistryHelper.ReadQWord(prefsKeyPath, RegValueNames.ServiceAutoStarted, 0L);
            var serviceStartTime = TimestampHelper.UnixTimestampMsToDateTime(itemValue);
            var bootEvents = BootTimeEventLogReader.ReadBootEvents();
            if (bootEvents.SystemStarted > serviceStartTime)
            {
                itemValue = TimestampHelper.DateTimeToUnixTimestampMs(dt);
                Microsoft.Win32.Registry.SetValue(prefsKeyPath, RegValueNames.ServiceAutoStarted, (long)itemValue, Microsoft.Win32.RegistryValueKind.QWord);
            }
        }

        private void NotifyFeatureUsed(FeatureUsedFeature feature)
        {
            var mixpanelData = FeatureUsedTracker.GetMixpanelData(feature);
            if (mixpanelData == null || this.MixpanelService == null)
            {
                return;
            }

            this.MixpanelService.SendEvent(new MixpanelSendEventArgs(mixpanelData.EventName, mixpanelData.EventKey, mixpanelData.EventValue));
        }

        public uint GetBootTimeInSec()
        {
            return _bootTime;
        }

        /// <summary>
        /// Returns false only while the stored value equals the current ServiceStartTime in
        /// milliseconds. Right after Run stores the start time on a new boot the two match; the
        /// one-second shift in the idle callback then makes them differ by 1000, so the result
        /// becomes true.
        /// </summary>
        public bool GetSystemReady()
        {
            var prefsKeyPath = Path.Combine(GlobalDefinitions.OptimizerRegKey, RootKeyNames.General);
            
            var itemValue = RegistryHelper.ReadQWord(prefsKeyPath, RegValueNames.ServiceAutoStarted, 0L);
            var serviceStartTime = TimestampHelper.DateTimeToUnixTimestampMs(BootTimeHelper.ServiceStartTime);

            return itemValue != serviceStartTime;
        }

        /// <summary>
        /// Uses the StartTime of the first process found under the host executable's name; with
        /// none running it logs an error and falls back to the current time.
        /// </summary>
        private DateTime GetOptimizerHostServiceStartTime()
        {
            var optimizerHostServiceProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("Dalrotia.OptimizerHost.exe"));
            if (optimizerHostServiceProcesses.Any())
            {
                Log.Verbose(LogModule.EntireSystemServicesManagement, string.Format("Optimizer Host service is found - start time: {0}", optimizerHostServiceProcesses.First().StartTime));
                return optimizerHostServiceProcesses.First().StartTime;
            }

            Log.Error(LogModule.EntireSystemServicesManagement, "Optimizer Host service is not found - boot time might be inaccurate");
            return DateTime.Now;
        }
        #endregion


    }
}
