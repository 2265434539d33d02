/*
 * This defines the thread seam through which the Mixpanel code runs background and delayed work.
 * The implementation queues each action on the thread pool and catches any exception, logging it
 * through the injected ILogger. An unhandled exception on a pool thread would otherwise end the
 * process.
 */
using System;
using System.Threading;
using Dalrotia.Common.Mixpanel.Logging;

namespace Dalrotia.Common.Mixpanel.Helper
{
    internal interface IThread
    {
        void StartOnThreadPool(Action action);
        void StartOnThreadPool(Func<bool> action);
        void Sleep(TimeSpan delay);
    }

    /// <summary>Runs work on the thread pool; failures are logged, never thrown to the pool.</summary>
    internal sealed class ThreadWrapper : IThread
    {
        private readonly ILogger _logger;

        public ThreadWrapper(ILogger logger)
        {
            _logger = logger;
        }

        public void StartOnThreadPool(Action action)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception error)
                {
                    _logger.Error(error, "Background work failed");
                }
            });
        }

        /// <summary>
        /// The bool result is discarded; this overload only lets callers pass a Func&lt;bool&gt;,
        /// and its exceptions are logged the same way.
        /// </summary>
        public void StartOnThreadPool(Func<bool> action) => StartOnThreadPool(() => { action(); });

        public void Sleep(TimeSpan delay) => Thread.Sleep(delay);
    }
}
