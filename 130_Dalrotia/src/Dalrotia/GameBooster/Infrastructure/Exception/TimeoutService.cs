/*
 * Creates cancellation tokens that a System.Threading.Timer cancels, or hands to a handler, after
 * a delay in milliseconds. Each call builds its own CancellationTokenSource and Timer and links
 * them through a cancelArgs holder passed as the timer state. Two StartTimer overloads share
 * startTimerHandled, which cancels and disposes the source on the first tick and runs an optional
 * callback through the token's registration. The ExpiredHandler overload leaves cancelling and
 * stopping the timer to the handler.
 */
using System;
using System.Reflection;
using System.Threading;

namespace Dalrotia.GameBooster.Infrastructure.Exception
{
    class TimeoutService:ITimeoutService
    {
        public CancellationToken StartTimer(int period)
        {
            return startTimerHandled(period, null);
        }

        public CancellationToken StartTimer(int period, Action OnExpiredCallback)
        {
            return startTimerHandled(period, OnExpiredCallback);
        }
        static CancellationToken  startTimerHandled(int period,Action OnExpiredCallback)
        {
            var token = new CancellationTokenSource();
            var CancelArgs = new cancelArgs(token);

            // The registration runs when Cancel is called, which here happens on the timer's
            // thread.
            token.Token.Register(() =>
            {
                if (OnExpiredCallback != null)
                {
                    OnExpiredCallback.Invoke();
                }
            }
            );
            // The timer is created with Timeout.Infinite so it cannot fire before the holder's
            // Timer property is set below.
            Timer timer = new Timer(e =>
            {
                cancelArgs cancel = e as cancelArgs;
                // This stops further ticks, because the period is also used as the repeat
                // interval.
                cancel.Timer.Change(-1, -1);
                try
                {
                    // Reflection reads a property named IsDisposed, non-public included. If the
                    // type has no such property, the code cancels anyway. Any exception is
                    // swallowed, so the timer is still disposed.
                    PropertyInfo p = token.GetType().GetProperty("IsDisposed", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (p == null || !(bool)p.GetValue(cancel.Token, null))
                    {
                        cancel.Token.Cancel();
                        cancel.Token.Dispose();
                    }
                }
                catch (System.Exception) { }

                cancel.Timer.Dispose();

            }, CancelArgs, Timeout.Infinite, Timeout.Infinite);

            CancelArgs.Timer = timer;
            // The period is both the due time and the interval. For example, 5000 first fires
            // after 5 seconds.
            timer.Change(period, period);

            return token.Token;
        }

        public CancellationToken StartTimer(int period,ExpiredHandler handler)
        {
            var token = new CancellationTokenSource();
            var CancelArgs = new cancelArgs(token);

            Timer timer = new Timer(e =>
            {
                cancelArgs cancel = e as cancelArgs;
                // The handler receives the source and the timer and must stop the timer itself;
                // otherwise it is called again every period.
                handler(cancel.Token, cancel.Timer);

            }, CancelArgs, Timeout.Infinite, Timeout.Infinite);

            CancelArgs.Timer = timer;
            timer.Change(period, period);

            return token.Token;
        }
        class cancelArgs{
            public cancelArgs(CancellationTokenSource token)
            {
                this.Token = token;
            }
            public CancellationTokenSource Token { get; set; }
            public Timer Timer { get; set; }
        }
    }
}
