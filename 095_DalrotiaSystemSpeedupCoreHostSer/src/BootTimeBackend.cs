/*
 * Measures boot time once per service process and reports it through the BootTimeReady event. Run
 * lets only the first call on any instance proceed. That call records the service start time and
 * stamps it in the registry if the system has booted since the last stamp. On Vista or later it
 * then schedules an idle wait. The idle callback computes the boot time, caches it in the static
 * field, and reads and removes one-shot optimizer flags from the registry to fill the event
 * arguments.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	using Dalrotia.Optimizer.Common.Tools;
	using Dalrotia.SystemSpeedup.Core.Common.Library;
	using Dalrotia.SystemSpeedup.Core.Host.Database;
	using Dalrotia.SystemSpeedup.Core.Host.Services.Startup;
	using Dalrotia.SystemSpeedup.Core.Services.Interface;
	using Microsoft.Win32;
	using System;
	using System.IO;
	using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log; // both usings above hold a Log: the host's one
	using LogModule = Dalrotia.SystemSpeedup.Core.Common.Library.LogModule;

	public partial class BootTimeBackend : HostBaseService
	{
        /// <summary>
        /// Static state is shared by every instance, so the cached boot time and the first-run flag
        /// hold per process, not per object.
        /// </summary>
        static BootTimeBackend()
        {
            BootTimeBackend._bootTime = 0;
            BootTimeBackend.SynchInstance = new object();
            BootTimeBackend._firstInstance = true;
        }

        public BootTimeBackend()
		{
			this._bootOptimizerRegKey = Path.Combine (GlobalDefinitions.SpeedupRegKey, "BootOptimizer");
        }

        private static uint _bootTime;

        private static object SynchInstance;

        private static bool _firstInstance;

        private readonly string _bootOptimizerRegKey;

        public IMixpanelServiceHost MixpanelService
		{
			get;
            set;
		}

        public event BootTimeReadyEventHandler BootTimeReady;

		/// <summary>
		/// Hands BootTimeIdleReady to the helper as its callback, which receives the elapsed
		/// idle-wait seconds.
		/// </summary>
		private void AddBootTime()
		{
			BootTimeHelper.ExecuteOnIdle(new Action<uint>(BootTimeIdleReady), 300);
		}

		/// <summary>
		/// Returns 0 until an idle callback has computed a nonzero boot time.
		/// </summary>
		public uint GetBootTimeInSec()
		{
            return BootTimeBackend._bootTime;
		}

        /// <summary>
        /// Compares the registry stamp with the current service start in milliseconds. Right after
        /// Run stamps this boot the two are equal, giving false. Once BootTimeIdleReady shifts
        /// ServiceStartTime by one second they differ, giving true.
        /// </summary>
        public bool GetSystemReady()
        {            
            string path = System.IO.Path.Combine(GlobalDefinitions.SpeedupRegKey, "General");
            long result = RegistryHelper.ReadQWord(path, "ServiceAutoStarted", 0L);
            long serviceStartTime = TimestampHelper.DateTimeToUnixTimestampMs(BootTimeHelper.ServiceStartTime);
            if (result != serviceStartTime)
                return true;
            return false;
        }

		private void OnSystemReady(object sender, FileSystemEventArgs fileSystemEventArgs)
		{
            if (!GlobalFunctions.IsVistaOrHigher())
			{
				return;
			}
			AddBootTime ();

			if (ScheduledStartup.AnyEntries())
			{
                NotifyFeatureUsed(FeatureUsedFeature.StartupSchedulerEntryExecuted);
            }
		}

        public void Run()
        {
            // Later calls, from any instance, get an all-false event and return without measuring
            // again.
            lock (SynchInstance)
            {
                if (_firstInstance)
                    _firstInstance = false;
                else
                {
                    if (BootTimeReady != null)
                    {
                        BootTimeReady(this, new BootTimeReadyEventArgs
                        {
                            Notify = false,
                            Optimized = false,
                            UltraOptimized = false
                        });
                    }
                    return;
                }
            }

            var serviceStart = GetOptimizerHostServiceStartTime();
            BootTimeHelper.ServiceStartTime = serviceStart;
            UpdateServiceAutoStartTime(serviceStart);

            OnSystemReady(this, null);
        }

        /// <summary>
        /// Overwrites the stamp only when the system booted after the stored time, so the first
        /// service start of each boot is kept. A missing value falls back to 0, the Unix epoch,
        /// which any boot is later than.
        /// </summary>
        private void UpdateServiceAutoStartTime(DateTime dt)
        {
            var keyPath = Path.Combine(GlobalDefinitions.SpeedupRegKey, "General");
            var val = RegistryHelper.ReadQWord(keyPath, "ServiceAutoStarted", 0);
            var serviceAutoStart = TimestampHelper.UnixTimestampMsToDateTime(val);
            var bootEvents = BootTimeEventLogReader.ReadBootEvents();
            if (bootEvents.SystemStarted > serviceAutoStart)
            {
                val = TimestampHelper.DateTimeToUnixTimestampMs(dt);
                Registry.SetValue(keyPath, "ServiceAutoStarted", val, RegistryValueKind.QWord);
            }
        }

        private void BootTimeIdleReady(uint elapsedSeconds)
        {
            Log.Info(LogModule.Database, string.Format("Waited for idle {0} sec.", elapsedSeconds));
                        
            var bootTime = BootTimeHelper.CalcBootTime(elapsedSeconds);

            // Moves ServiceStartTime one second past the registry stamp, which makes
            // GetSystemReady return true from here on.
            BootTimeHelper.ServiceStartTime = BootTimeHelper.ServiceStartTime.AddSeconds(1);
            
            if (bootTime == 0)
            {
                if (BootTimeReady != null)
                {
                    BootTimeReady(this, new BootTimeReadyEventArgs 
                    { 
                        Notify = false, 
                        Optimized = false, 
                        UltraOptimized = false 
                    });
                }
                return;
            }

            // Reads -1 when absent. A value of 0 means the last counted restart has happened, and
            // deleting it means ultra-optimized is reported only once.
            int restartsLeft = RegistryHelper.ReadInteger(_bootOptimizerRegKey, "RestartsLeft", -1);
            bool ultraOptimized = restartsLeft == 0;
            if (ultraOptimized)
            {
                RegistryHelper.DeleteValue(_bootOptimizerRegKey, "RestartsLeft");
            }

            // Also one-shot: the flag is removed after it is read.
            bool optimized = RegistryHelper.ReadInteger(_bootOptimizerRegKey, "Optimized", 0) == 1;
            if (optimized)
            {
                RegistryHelper.DeleteValue(_bootOptimizerRegKey, "Optimized");
            }

            optimized |= ultraOptimized;

            _bootTime = bootTime;
            // Notify is true when RestartsLeft is absent or 0, and false while restarts remain,
            // for example 2.
            if (BootTimeReady != null)
            {
                BootTimeReady(this, new BootTimeReadyEventArgs
                {
                    Notify = restartsLeft <= 0,
                    Optimized = optimized,
                    UltraOptimized = ultraOptimized
                });
            }
        }
    }
}
