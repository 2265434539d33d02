namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Threading;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// Abstraction for waiting for asynchronous results.
    /// </summary>
    public static class Wait
    {
        private static readonly Lazy<ILogger> Logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Waits for the condition to become true, until timeout.
        /// </summary>
        /// <param name="condition">The predicate that checks for the result.</param>
        /// <param name="waitDescription">The description to put in the log when the wait fails.</param>
        /// <param name="timeout">The maximum amount of wait time before timeout.</param>
        /// <param name="interval">The number of milliseconds to wait inbetween checks.</param>
        /// <returns>true, if the task finished in time, false if the timeout occured</returns>
        /// <remarks>This method evaluates the condition predicate once before setting up a timeout.
        /// That means that if you sleep inside the predicate, it will have at least one iteration that
        /// ignores the timeout.</remarks>
        public static bool Until(
            Func<bool> condition,
            string waitDescription,
            TimeSpan timeout,
            TimeSpan interval)
        {
            // evaluate the condition first once
            if (condition())
            {
                // if that one returns true, there is no need to
                // set up an expensive timeout logic
                return true;
            }

            // Otherwise evaluate the condition further and
            // check if it returns in time or if we need to time it out.
            Logger.Value.Debug("Begin wait for {0}.", waitDescription);

            // This stays false if the loop never runs, so a zero or negative timeout returns false
            // after the single early check.
            bool successful = false;
            // DateTime.Now follows wall-clock changes, so a clock adjustment during the wait can
            // shorten or lengthen it.
            var endTime = DateTime.Now.Add(timeout);

            // The deadline is checked only between iterations. A 1 s timeout with a 300 ms
            // interval tests at roughly 0, 300, 600 and 900 ms, and a slow condition or the final
            // sleep can push the total past the timeout.
            while (DateTime.Now < endTime)
            {
                successful = condition();
                if (successful)
                {
                    // get out and return true
                    break;
                }

                // The sleep happens even when it ends past the deadline, so overrun can reach one
                // full interval.
                Thread.Sleep(interval);
            }

            if (successful)
            {
                Logger.Value.Debug("Finished wait for {0}.", waitDescription);
            }
            else
            {
                // A timeout is logged as a warning, but the caller decides how to react to false.
                Logger.Value.Warn("Timed out waiting for {0}.", waitDescription);
            }

            return successful;
        }
    }
}
