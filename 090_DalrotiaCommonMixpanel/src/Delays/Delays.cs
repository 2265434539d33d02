using System;
using Dalrotia.Common.Mixpanel.Helper;

namespace Dalrotia.Common.Mixpanel.Delays
{
    /// <summary>Waits between retries of a failed send.</summary>
    public interface IDelayAwaiter
    {
        /// <summary>Waits the next delay; false when no retry is left.</summary>
        bool Wait();

        /// <summary>Starts the delays over after a send that needs no retry.</summary>
        void Reset();
    }

    internal sealed class RandomTimeSpan
    {
        private readonly Random _random = new Random();
        private readonly TimeSpan _min;
        private readonly TimeSpan _max;

        public RandomTimeSpan(TimeSpan min, TimeSpan max)
        {
            _min = min;
            _max = max;
        }

        public TimeSpan Next()
        {
            lock (_random)
            {
                return TimeSpan.FromTicks(_min.Ticks + (long)(_random.NextDouble() * (_max.Ticks - _min.Ticks)));
            }
        }
    }

    /// <summary>
    /// Each wait takes the current delay plus jitter, then moves to the next delay; once the next
    /// delay exceeds the maximum, no retry is left until Reset.
    /// </summary>
    internal sealed class IncreasingDelayAwaiter : IDelayAwaiter
    {
        private readonly IThread _thread;
        private readonly TimeSpan _initialDelay;
        private readonly TimeSpan _maximumDelay;
        private readonly Func<TimeSpan, TimeSpan> _nextDelay;
        private readonly RandomTimeSpan _jitter;
        private TimeSpan _delay;

        public IncreasingDelayAwaiter(IThread thread, TimeSpan initialDelay, TimeSpan maximumDelay, Func<TimeSpan, TimeSpan> nextDelay, RandomTimeSpan jitter)
        {
            _thread = thread;
            _initialDelay = _delay = initialDelay;
            _maximumDelay = maximumDelay;
            _nextDelay = nextDelay;
            _jitter = jitter;
        }

        public bool Wait()
        {
            var delay = _delay;
            if (delay > _maximumDelay)
            {
                return false;
            }

            var wait = delay + _jitter.Next();
            _thread.Sleep(wait < TimeSpan.Zero ? TimeSpan.Zero : wait);
            _delay = _nextDelay(delay);
            return true;
        }

        public void Reset() => _delay = _initialDelay;
    }
}
