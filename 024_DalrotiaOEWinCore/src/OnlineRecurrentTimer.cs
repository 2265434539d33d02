/*
 * Runs two groups of imported actions on fixed intervals, one every 6 hours and one every 24
 * hours, but only while the internet connection is online. Each group's last run is stored as a
 * Unix timestamp in data storage under its own key, so after a restart Start continues the
 * countdown instead of waiting a full interval. If a timer fires while offline, no handlers run
 * and no timestamp is saved. Instead the class subscribes to the connection monitor and calls
 * Start again once the status becomes Online. Start must be called once to begin, and Dispose
 * disposes both timers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    /*
     * LastTimerResetTimestamp = unix timestamp of the last run of the six-hours timer
     * LastManifestCheckUpdateDate = unix timestamp of the last run of the daily timer (includes manifest check, ...)
    */
    [Export(typeof(IOnlineRecurrentTimer))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class OnlineRecurrentTimer : IOnlineRecurrentTimer, IDisposable
    {
        /// <summary>
        /// Copied from the imports at construction; ForEach runs the actions in list order.
        /// </summary>
        private readonly List<Action> dailyHandlers;
        private readonly List<Action> sixHoursHandlers;
        private readonly IDataStorage dataStorage;
        private readonly IDelayedTimer delayedSixHoursTimer;
        private readonly IInternetConnectionMonitor internetConnectionMonitor;
        private readonly IDelayedTimer delayedDailyTimer;
        private bool disposed;
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Guards the unsubscribe-then-subscribe pair so two elapsed callbacks cannot interleave
        /// it.
        /// </summary>
        private readonly object internetConnectionLock = new object();

        /// <summary>
        /// The NonShared imports give the daily and six-hour timers separate instances. The handler
        /// lists come from the two contract names.
        /// </summary>
        [ImportingConstructor]
        public OnlineRecurrentTimer(IDataStorage dataStorage,
                                    [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]
                                    IDelayedTimer delayedDailyTimer,
                                    [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]
                                    IDelayedTimer delayedSixHoursTimer,
                                    [ImportMany("ScheduledDailyActionAttribute")]
                                    IEnumerable<Action> dailyHandlers,
                                    [ImportMany("Scheduled6hoursActionAttribute")]
                                    IEnumerable<Action> sixHoursHandlers,
                                    IInternetConnectionMonitor internetConnectionMonitor)
        {
            this.dataStorage = dataStorage;
            this.delayedDailyTimer = delayedDailyTimer;
            this.delayedSixHoursTimer = delayedSixHoursTimer;
            this.internetConnectionMonitor = internetConnectionMonitor;
            this.dailyHandlers = new List<Action>(dailyHandlers);
            this.sixHoursHandlers = new List<Action>(sixHoursHandlers);

            // Handlers are attached here, but nothing fires until Start sets the timers running.
            this.delayedDailyTimer.Elapsed += this.DailyTimerElapsed;
            this.delayedSixHoursTimer.Elapsed += this.SixHoursTimerElapsed;
        }

        /// <summary>
        /// Minimal delay if no update interval was reached.
        /// </summary>
        public static TimeSpan MinimalTriggerTimeSpan { get; set; } = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Ignores every status except Online, and unsubscribes before Start so that one reconnect
        /// triggers only one restart.
        /// </summary>
        private void OnInternetStatusChanged(object sender, EventArgs eventArgs)
        {
            if(this.internetConnectionMonitor.LastKnownStatus != InternetConnectionStatus.Online)
            {
                return;
            }

            this.internetConnectionMonitor.StatusChanged -= this.OnInternetStatusChanged;
            this.Start();
        }

        private void SixHoursTimerElapsed(object sender, EventArgs eventArgs)
        {
            // Returning early leaves the stored timestamp unchanged. After a reconnect the elapsed
            // time is therefore at least the interval, so the timer fires again after
            // MinimalTriggerTimeSpan, 15 seconds by default.
            if (this.TryMonitorInternetConnection()) { return; }
            // The timestamp is saved before the handlers run, so the next interval is counted from
            // the start of this run.
            this.SaveUnixTimeForLastTimerReset("LastTimerResetTimestamp");
            this.sixHoursHandlers.ForEach(Catch.All);
        }

        private void DailyTimerElapsed(object sender, EventArgs eventArgs)
        {
            if (this.TryMonitorInternetConnection()) { return; }
            this.SaveUnixTimeForLastTimerReset("LastManifestCheckUpdateDate");
            this.dailyHandlers.ForEach(Catch.All);
        }

        /// <summary>
        /// Initialize the OnlineRecurrentTimer class. Start all timer.
        /// </summary>
        public void Start()
        {
            // Both timers are stopped and restarted each time, so calling Start again, as
            // OnInternetStatusChanged does, resets both countdowns from the stored timestamps.
            this.StartTimer("LastTimerResetTimestamp", this.delayedSixHoursTimer, TimeSpan.FromHours(6));
            this.StartTimer("LastManifestCheckUpdateDate", this.delayedDailyTimer, TimeSpan.FromHours(24));
        }

        private bool TryMonitorInternetConnection()
        {
            lock (this.internetConnectionLock)
            {
                if (this.internetConnectionMonitor.LastKnownStatus == InternetConnectionStatus.Online)
                {
                    return false;
                }

                // Removing the handler first keeps at most one subscription, even when both timers
                // fire while offline.
                this.internetConnectionMonitor.StatusChanged -= this.OnInternetStatusChanged;
                this.internetConnectionMonitor.StatusChanged += this.OnInternetStatusChanged;

                return true;
            }
        }

        private void StartTimer(string key, IDelayedTimer delayedTimer, TimeSpan timeSpan)
        {
            delayedTimer.Stop();
            // Passes both the full interval and the remaining time worked out from the stored
            // timestamp for this key.
            delayedTimer.Start(timeSpan, this.GetRemainingTimeSpanTillNextUpdate(key, timeSpan));
        }

        private void SaveUnixTimeForLastTimerReset(string key)
        {
            try
            {
                // The value is written as invariant-culture text of the current UTC Unix time.
                dataStorage.SetApplicationProperty(
                    key,
                    DateTime.UtcNow.ToUnixTime().ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exception)
            {
                this.logger.Value.Error(exception, "Not possible to update time to datastorage. Key: " + key + ".");
            }        }

        private string GetUnixTimeForLastTimerReset(string key)
        {
            return dataStorage.GetApplicationProperty(key);
        }

        /// <summary>
        /// The six-hour timer with a last run 2 hours ago gets 6h − 2h = 4h. A last run 7 hours ago
        /// gives 7h ≥ 6h, so it gets 15 s. A timestamp in the future gives a negative span, so 15
        /// s. A missing value also gives 15 s. Any exception gives the full interval.
        /// </summary>
        private TimeSpan GetRemainingTimeSpanTillNextUpdate(string key, TimeSpan updateInterval)
        {
            try
            {
                var lastUpdate = GetUnixTimeForLastTimerReset(key);
                if (string.IsNullOrEmpty(lastUpdate))
                {
                    return MinimalTriggerTimeSpan;
                }

                var timeSpan = CalculateTimeSpanSinceLastUpdate(lastUpdate);
                if (timeSpan.TotalSeconds >= updateInterval.TotalSeconds || timeSpan < TimeSpan.Zero)
                {
                    return MinimalTriggerTimeSpan;
                }

                return updateInterval - timeSpan;
            }
            catch (Exception exception)
            {
                logger.Value.Warn("Can't calculate remaining TimeSpan untill next update: " + exception);
                return updateInterval;
            }
        }

        private TimeSpan CalculateTimeSpanSinceLastUpdate(string lastUpdate)
        {
            double lastUpdateFromUnixTime;
            if (double.TryParse(lastUpdate, out lastUpdateFromUnixTime))
            {
                return DateTime.UtcNow.Subtract(lastUpdateFromUnixTime.FromUnixTime());
            }
            // MaxValue makes the caller's "at least the interval" check true, so an unparseable
            // value fires after the minimal delay.
            return TimeSpan.MaxValue;
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops; the two timers are disposed only on
        /// the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed) { return; }

            if (disposing)
            {
                this.delayedSixHoursTimer?.Dispose();
                this.delayedDailyTimer?.Dispose();
            }

            this.disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
