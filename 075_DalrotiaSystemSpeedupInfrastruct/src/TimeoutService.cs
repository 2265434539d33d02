/*
 * Hands out cancellation tokens that a thread-pool timer cancels after a given number of
 * milliseconds. Each call builds its own CancellationTokenSource and Timer, linked through a
 * cancelArgs object passed as the timer state. The timer is created stopped and is started only
 * after cancelArgs.Timer is set, so its callback never sees a null Timer. Two overloads go through
 * startTimerHandled, which cancels the source on the first tick; the ExpiredHandler overload
 * passes source and timer to the caller's handler instead.
 */
using System;
using System.Threading;
using System.Reflection;


namespace Dalrotia.SystemSpeedup.Infrastructure.Exception
{
    public delegate void ExpiredHandler(CancellationTokenSource token, Timer timer);

    public interface ITimeoutService
    {
        CancellationToken StartTimer(int period);
        CancellationToken StartTimer(int period, Action OnExpiredCallback);
        CancellationToken StartTimer(int period, ExpiredHandler handler);
    }

    class TimeoutService : ITimeoutService
    {
        #region ITimeoutService members
        public CancellationToken StartTimer(int period)
        {
            return startTimerHandled(period, null);
        }

        public CancellationToken StartTimer(int period, Action OnExpiredCallback)
        {
            return startTimerHandled(period, OnExpiredCallback);
        }

        /// <summary>
        /// Carries the source and its timer to the callback as one state object; Timer is filled in
        /// later because the timer needs this state first.
        /// </summary>
        private class cancelArgs
        {
            public cancelArgs(CancellationTokenSource token)
            { Token = token; }
            public CancellationTokenSource Token
            { get; set; }
            public Timer Timer
            { get; set; }
        }

        private static CancellationToken startTimerHandled(int period, Action OnExpiredCallback)
        {
            CancellationTokenSource tokenSource = new CancellationTokenSource();

            cancelArgs _cancelArgs = new cancelArgs(tokenSource);
            // Cancel from the timer tick runs this registration, which invokes the optional
            // callback.
            tokenSource.Token.Register(() =>
            {
                if (OnExpiredCallback != null)
                {
                    OnExpiredCallback();
                }
            });
            Timer timer = new Timer((e) =>
            {
                cancelArgs _e = e as cancelArgs;
                // Halts the repeating period before cancelling, so a slow cancel cannot overlap
                // another tick.
                _e.Timer.Change(Timeout.Infinite, Timeout.Infinite);

                try
                {
                    // fix issue#3966 , for WaitHandle.Close implementation issue in .Net 4.0  
                    // https://connect.microsoft.com/VisualStudio/feedback/details/567446/cancellationtokensource-cancel-then-dispose-can-throw-objectdisposedexception-on-manualreseteventslim?wa=wsignin%3D1.0&sa=47F59DBCF71F46149115FF9FE96F532E
                    // Fixed in .Net 4.5
                    PropertyInfo isDisposedProperty = tokenSource.GetType().GetProperty("IsDisposed", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                    // If no IsDisposed property exists, the source is cancelled anyway; otherwise
                    // an already disposed source is left alone.
                    if (isDisposedProperty == null || !(bool)isDisposedProperty.GetValue(_e.Token, null))
                    {
                        _e.Token.Cancel();
                        _e.Token.Dispose();
                    }
                }
                catch (System.Exception)
                {
                    // igore any exception
                }
                // Sits outside the try, so the timer is disposed even when cancelling throws.
                _e.Timer.Dispose();
            }, _cancelArgs, Timeout.Infinite, Timeout.Infinite);

            _cancelArgs.Timer = timer;
            // With period 5000, the first tick comes after 5 seconds.
            timer.Change(period, period);

            return tokenSource.Token;
        }


        public CancellationToken StartTimer(int period, ExpiredHandler handler)
        {
            CancellationTokenSource tokenSource = new CancellationTokenSource();

            cancelArgs _cancelArgs = new cancelArgs(tokenSource);

            Timer timer = new Timer((e) =>
            {
                cancelArgs _e = e as cancelArgs;
                // The service never stops, cancels or disposes anything here, so the handler runs
                // every period until it does.
                handler(_e.Token, _e.Timer);
            }, _cancelArgs, Timeout.Infinite, Timeout.Infinite);

            _cancelArgs.Timer = timer;
            timer.Change(period, period);

            return tokenSource.Token;
        }

        #endregion
    }
}
