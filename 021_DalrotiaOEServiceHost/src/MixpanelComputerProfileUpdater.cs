/*
 * Periodically sends a device profile update through the event tracker and records the UTC Unix
 * time of each send in application data storage. StartRecurrentUpdateCheck reads that timestamp to
 * work out how much of the interval is left. It then starts the delayed timer with that amount as
 * the first delay and the full interval as the period. Each tick calls SendUpdate, which refreshes
 * the stored timestamp so that a later restart resumes the same schedule.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.Globalization;

    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.Utility;
    using Dalrotia.OE.WinCore.Utility;
    using ServiceStack.Text;

    public class MixPanelComputerProfileUpdater
    {
        private readonly IDataStorage dataStorage;
        private readonly IEventTracker eventTracker;
        private readonly IDelayedTimer delayedTimer;
        private bool disposed;

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private TimeSpan updateInterval = TimeSpan.FromHours(24);

        public MixPanelComputerProfileUpdater(IDataStorage dataStorage, IEventTracker eventTracker, IDelayedTimer delayedTimer)
        {
            this.dataStorage = dataStorage;
            this.eventTracker = eventTracker;
            this.delayedTimer = delayedTimer;
            // The handler is attached once here, but the timer only runs after
            // StartRecurrentUpdateCheck.
            this.delayedTimer.Elapsed += (sender, args) => this.SendUpdate();
        }

        private void SendUpdate()
        {
            this.logger.Value.Debug("Send Mixpanel computer profile update");

            // send info
            this.eventTracker.SendDeviceUpdate();

            // save information that profile upload happened
            this.dataStorage.SetApplicationProperty(
                    "LastMixpanelComputerProfileUpdateDate",
                    DateTime.UtcNow.ToUnixTime().ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        ///   Starts automatic computer profile updates after an interval passed.
        /// </summary>
        /// <param name="updateInterval">
        ///   The update interval.
        /// </param>
        public void StartRecurrentUpdateCheck(TimeSpan updateInterval)
        {
            // Fallback first delay of 1 ms, kept when computing the remaining time throws, so an
            // update is sent almost at once.
            var dueTime = TimeSpan.FromMilliseconds(1);

            // Stored before the calculation because GetRemainingTimeSpanTillNextUpdate compares
            // against this field.
            this.updateInterval = updateInterval;

            try
            {
                dueTime = this.GetRemainingTimeSpanTillNextUpdate();
            }
            catch (Exception e)
            {
                this.logger.Value.Error(e, "Can't calculate time span to next update.");
            }

            this.delayedTimer.Start(this.updateInterval, dueTime);
        }

        private TimeSpan GetRemainingTimeSpanTillNextUpdate()
        {
            string lastUpdate = this.dataStorage.GetApplicationProperty("LastMixpanelComputerProfileUpdateDate");

            if (string.IsNullOrEmpty(lastUpdate))
            {
                return TimeSpan.FromMilliseconds(1);
            }

            var diffLastUpdateToNow = this.CalculateTimeSpanFromLastUpdate(lastUpdate);

            // An unparsable timestamp yields TimeSpan.MaxValue and also lands here, so it is
            // treated as overdue.
            if (diffLastUpdateToNow.TotalSeconds >= this.updateInterval.TotalSeconds)
            {
                return TimeSpan.FromMilliseconds(1);
            }

            // Example: with a 24 h interval and the last update 18 h ago, the first tick comes in
            // 6 h.
            return this.updateInterval - diffLastUpdateToNow;
        }

        private TimeSpan CalculateTimeSpanFromLastUpdate(string lastUpdate)
        {
            double unixLastUpdateTime;

            if (double.TryParse(lastUpdate, out unixLastUpdateTime))
            {
                // The stored value is seconds since the Unix epoch in UTC, as written by
                // SendUpdate with invariant culture.
                return DateTime.UtcNow.Subtract(unixLastUpdateTime.FromUnixTime());
            }

            return TimeSpan.MaxValue;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Only the timer is released, and repeat calls are ignored through the disposed
                // flag.
                if (disposing && this.delayedTimer != null)
                {
                    this.delayedTimer.Dispose();
                }

                this.disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
