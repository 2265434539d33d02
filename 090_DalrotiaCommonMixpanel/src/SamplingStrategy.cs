/*
 * Caps tracked events at 100 for each pair of event name and date. TryIncreaseEventCounter counts
 * and admits an event while its pair is below the cap, and IsThresholdReached only reports the
 * cap. A call that finds a count of exactly 100 bumps it to 101 and raises ThresholdReached, so
 * the event fires once per pair. A timer starts at the next local midnight and then runs daily to
 * drop old dates, and one reader-writer lock guards the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dalrotia.Common.Mixpanel
{
    internal sealed class SamplingStrategy : ISamplingStrategy, IDisposable
    {
        private const int Threshold = 100;
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private readonly Timer _timer;
        private readonly IDictionary<KeyValuePair<string, DateTime>, int> _eventsCountMap = new Dictionary<KeyValuePair<string, DateTime>, int>();

        public SamplingStrategy()
        {
            var now = DateTime.Now;
            // For example, at 18:00 this is 6 hours, or 21,600,000 ms, so cleanup starts at the
            // next midnight.
            var msToNextDay = TotalMilliseconds(now.Date.AddDays(1).Subtract(now));
            var msCleanupInterval = TotalMilliseconds(TimeSpan.FromDays(1));

            _timer = new Timer(CleanupOldRecords, null, msToNextDay, msCleanupInterval);
        }

        public event Action<string> ThresholdReached;
        
        public bool IsThresholdReached(string eventName, DateTime date)
        {
            var key = new KeyValuePair<string, DateTime>(eventName, date);

            _lock.EnterReadLock();
            bool isThresholdReached;
            int count;
            try
            {
                isThresholdReached = _eventsCountMap.TryGetValue(key, out count) && count >= Threshold;
            }
            finally
            {
                _lock.ExitReadLock();
            }

            // Count is 0 for an absent pair, so only a stored count of 100 triggers anything here.
            CheckThresholdAndRaiseEvent(key, count);

            return isThresholdReached;
        }

        public bool TryIncreaseEventCounter(string eventName, DateTime date)
        {
            var key = new KeyValuePair<string, DateTime>(eventName, date);

            _lock.EnterUpgradeableReadLock();
            int count;
            try
            {
                // Calls 1 to 100 take the count from 0 to 100 and return true, and the 101st call
                // finds 100 and falls through. Increment upgrades to the write lock while this
                // lock is held.
                if (!_eventsCountMap.TryGetValue(key, out count) || count < Threshold)
                {
                    Increment(key, count);
                    return true;
                }
            }
            finally
            {
                _lock.ExitUpgradeableReadLock();
            }

            CheckThresholdAndRaiseEvent(key, count);

            return false;
        }

        private void CheckThresholdAndRaiseEvent(KeyValuePair<string, DateTime> key, int count)
        {
            if (count != Threshold)
            {
                return;
            }

            Increment(key, count);

            ThresholdReached?.Invoke(key.Key);
        }

        private void Increment(KeyValuePair<string, DateTime> key, int count)
        {
            LockedWrite(() => _eventsCountMap[key] = count + 1);
        }

        private void CleanupOldRecords(object state)
        {
            LockedWrite(() =>
            {
                var today = DateTime.Today;
                // Keeps today and yesterday, so on the 10th an entry dated the 8th is removed.
                // ToList lets the loop remove keys from the map it is filtering.
                foreach (var mapEntryKey in _eventsCountMap.Keys.Where(x => today > x.Value && today.Subtract(x.Value).Days > 1).ToList())
                {
                    _eventsCountMap.Remove(mapEntryKey);
                }
            });
        }

        private void LockedWrite(Action action)
        {
            _lock.EnterWriteLock();
            try
            {
                action();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        private static int TotalMilliseconds(TimeSpan time)
        {
            // One day is 86,400,000 ms, which fits in an int.
            return Convert.ToInt32(time.TotalMilliseconds);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
