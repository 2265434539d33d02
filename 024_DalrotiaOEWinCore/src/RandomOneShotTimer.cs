namespace Dalrotia.OE.WinCore
{
    using System;
    using System.ComponentModel.Composition;

    using Interface;

    /// <summary>
    /// NonShared gives every importer its own instance and its own inner timer.
    /// </summary>
    [Export(typeof(IRandomOneShotTimer))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RandomOneShotTimer : IRandomOneShotTimer
    {
        private IOneShotTimer oneShotTimer;
        private bool disposed;

        [ImportingConstructor]
        public RandomOneShotTimer([Import(RequiredCreationPolicy = CreationPolicy.NonShared)] IOneShotTimer oneShotTimer)
        {
            this.oneShotTimer = oneShotTimer;
            this.oneShotTimer.Elapsed += this.OnOneShotTimerElapsed;
        }

        public event EventHandler Elapsed;

        /// <summary>
        /// Gets a value indicating whether is running.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsRunning
        {
            get
            {
                return this.oneShotTimer.IsRunning;
            }
        }

        /// <summary>
        ///     Starts the <see cref="RandomOneShotTimer"/> with a random interval between the given bounds.
        /// </summary>
        /// <param name="minInterval">
        /// Lower bound of the interval when <see cref="Elapsed"/> is raised.
        /// </param>
        /// <param name="maxInterval">
        /// Upper bound of the interval when <see cref="Elapsed"/> is raised.
        /// </param>
        public void Start(TimeSpan minInterval, TimeSpan maxInterval)
        {
            this.oneShotTimer.Start(this.GetRandomWaitTime(minInterval, maxInterval));
        }

        /// <summary>
        /// Stops the <see cref="IRandomOneShotTimer"/>.
        /// </summary>
        public void Stop()
        {
            this.oneShotTimer.Stop();
        }

        private TimeSpan GetRandomWaitTime(TimeSpan minInterval, TimeSpan maxInterval)
        {
            // A new time-seeded Random per call; calls close together may produce the same delay.
            var random = new Random(); // implicit seed
            // Random.Next excludes the upper bound; min 1 s and max 5 s give 1000 to 4999 ms.
            // Intervals beyond int milliseconds, about 24.8 days, overflow the cast, and max below
            // min throws.
            return TimeSpan.FromMilliseconds(random.Next((int)minInterval.TotalMilliseconds, (int)maxInterval.TotalMilliseconds));
        }

        private void OnOneShotTimerElapsed(object sender, EventArgs args)
        {
            this.Elapsed.SafeInvoke(this, args);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing && this.oneShotTimer != null)
            {
                // Unsubscribes before disposing the timer so no late Elapsed reaches this
                // instance.
                this.oneShotTimer.Elapsed -= this.OnOneShotTimerElapsed;
                this.oneShotTimer.Dispose();
                this.oneShotTimer = null;
            }

            this.disposed = true;
        }
    }
}
