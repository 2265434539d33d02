/*
 * Sends a Mixpanel profile update about once a day, paced by a one-shot timer.
 * StartRecurrentUpdate works out a delay from the last-update timestamp in application storage and
 * arms the timer. When the timer fires, SendUpdate does one of two things: if connected, it sends
 * the profile, stores the date and re-arms the timer; if offline, it waits for the connection
 * monitor to report Connected and then restarts. Any unreadable or out-of-range timestamp results
 * in an almost immediate update after 1 ms.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IMixPanelProfileUpdater))]
    public class MixPanelProfileUpdater : IMixPanelProfileUpdater, IDisposable
    {
        private readonly IDataStorage dataStorage;
        private readonly IInternetConnectionMonitor internetConnectionMonitor;
        private readonly IOneShotTimer oneShotTimer;
        private readonly IMixPanelProfileDataFactory mixPanelProfileDataFactory;
        private bool disposed;

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private readonly TimeSpan updateIntervalDelay = TimeSpan.FromSeconds(10);

        [ImportingConstructor]
        public MixPanelProfileUpdater(IDataStorage dataStorage, IInternetConnectionMonitor internetConnectionMonitor, IOneShotTimer oneShotTimer, IMixPanelProfileDataFactory mixPanelProfileDataFactory)
        {
            this.dataStorage = dataStorage;
            this.internetConnectionMonitor = internetConnectionMonitor;
            this.mixPanelProfileDataFactory = mixPanelProfileDataFactory;
            this.oneShotTimer = oneShotTimer;
            // This timer event is the only path to SendUpdate, so each StartRecurrentUpdate call
            // leads to at most one update attempt.
            this.oneShotTimer.Elapsed += (sender, args) => SendUpdate();
        }

        private void OnInternetStatusChanged(object sender, EventArgs eventArgs)
        {
            if (internetConnectionMonitor.LastKnownStatus == InternetConnectionStatus.Connected)
            {
                // Detaching first keeps later status changes from restarting the schedule again
                // while the timer is already armed.
                internetConnectionMonitor.StatusChanged -= OnInternetStatusChanged;
                StartRecurrentUpdate();
            }
        }

        private void SendUpdate()
        {
            if (internetConnectionMonitor.LastKnownStatus != InternetConnectionStatus.Connected)
            {
                // The timer is not re-armed here, so updates pause until the monitor reports
                // Connected.
                internetConnectionMonitor.StatusChanged += OnInternetStatusChanged;
            }
            else
            {
                UpdateProfile();
                // The timestamp must be saved before StartRecurrentUpdate, which reads it back to
                // compute the next delay.
                RememberLastProfileUpdate();
                StartRecurrentUpdate();
            }
        }
        private void UpdateProfile()
        {
            var data = mixPanelProfileDataFactory.Create();
            logger.Value.Debug("Sending Mixpanel profile update");
            OeMixpanelEventTracker.Instance.UpdateProfile(data.SetProperties, data.SetOnceProperties, data.UnsetProperties);
        }

        private void RememberLastProfileUpdate()
        {
            // Only the UTC date is stored, so it marks midnight. An update at 15:00 UTC gives 24h
            // − 15h + 10s, which schedules the next one at 00:00:10 the following day.
            var timestamp = DateTime.UtcNow.Date.ToUnixTime().ToString(CultureInfo.InvariantCulture);
            dataStorage.SetApplicationProperty("LastMixpanelComputerProfileUpdateDate", timestamp);
        }

        public void StartRecurrentUpdate()
        {
            // If the calculation throws, this 1 ms fallback makes the update fire almost at once.
            var delayMs = TimeSpan.FromMilliseconds(1);
            try
            {
                delayMs = GetRemainingTimeSpanTillNextUpdate();
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Can't calculate time span to next update.");
            }
            oneShotTimer.Start(delayMs);
        }

        private TimeSpan GetRemainingTimeSpanTillNextUpdate()
        {
            var lastUpdate = dataStorage.GetApplicationProperty("LastMixpanelComputerProfileUpdateDate");
            if (string.IsNullOrEmpty(lastUpdate))
            {
                return TimeSpan.FromMilliseconds(1);
            }
            // Returns TimeSpan.MaxValue when the stored text is not a number, as a signal for the
            // check below.
            var timeSinceLastUpdate = CalculateTimeSpanFromLastUpdate(lastUpdate);
            if (timeSinceLastUpdate == TimeSpan.MaxValue)
            {
                return TimeSpan.FromMilliseconds(1);
            }
            var updateInterval = TimeSpan.FromDays(1) - timeSinceLastUpdate + updateIntervalDelay;

            // A negative value means more than a day has passed. A value beyond int.MaxValue
            // milliseconds (about 24.8 days) comes from a timestamp far in the future. Both cases
            // update right away.
            if (updateInterval.TotalMilliseconds < 0 || updateInterval.TotalMilliseconds > int.MaxValue)
            {
                return TimeSpan.FromMilliseconds(1);
            }
            return updateInterval;
        }

        private TimeSpan CalculateTimeSpanFromLastUpdate(string lastUpdate)
        {
            double unixLastUpdateTime;
            if (!double.TryParse(lastUpdate, out unixLastUpdateTime))
            {
                return TimeSpan.MaxValue;
            }

            var utcLastUpdateTime = unixLastUpdateTime.FromUnixTime();
            return DateTime.UtcNow.Subtract(utcLastUpdateTime);
        }

        /// <summary>
        /// Only the timer is released. The disposed flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                if (oneShotTimer != null)
                {
                    oneShotTimer.Dispose();
                }
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
