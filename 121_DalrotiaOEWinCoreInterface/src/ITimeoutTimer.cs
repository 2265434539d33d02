using System;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Swallows Elapsed event after first Elapsed event if Timeout has not been reached. 
    /// You can call Restart() to indefinitely restart the inner timer and wait for your timeout time.
    /// Restarts handler internally, so can be called anytime. Once you get an Elapsed event 
    /// the timer stops.
    /// </summary>
    public interface ITimeoutTimer : IDisposable
    {
        /// <summary>
        /// Fires at most once per Start and then stops. Example: an interval of 5 s with a timeout
        /// of 3 s never fires.
        /// </summary>
        event EventHandler Elapsed;

        /// <summary>
        /// Starts wait for given time, once interval has elapsed and timeout is not reached the elapsed event is fired.
        /// In case of Timeout no elapsed event will be fired.
        /// </summary>
        /// <param name="interval">time to wait before triggering the event</param>
        /// <param name="timeout">overall timeout</param>
        void Start(TimeSpan interval, TimeSpan timeout);

        void Stop();

        bool IsRunning();
    }
}
