using System;
using System.Collections.Generic;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;


namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    /// <summary>
    /// Sleeps TPL task for a while
    /// </summary>
    public static class TaskDelay
    { 
        /// <summary>
        /// Ranges are in milliseconds, min inclusive and max exclusive for Random.Next. For
        /// example, ShortDelay gives 10000 to 14999 ms, and OneDay gives 24 h up to just under 25
        /// h, which still fits an int.
        /// </summary>
        private static readonly Dictionary<TaskDelayItem, Tuple<int, int>> Items = new Dictionary<TaskDelayItem, Tuple<int, int>>
        {
            { TaskDelayItem.Immediate, Tuple.Create(1*1000, 5*1000) },
            { TaskDelayItem.ShortDelay, Tuple.Create(10*1000, 15*1000) },
            { TaskDelayItem.MediumDelay, Tuple.Create(5*60*1000, 7*60*1000) },
            { TaskDelayItem.LongDelay, Tuple.Create(15*60*1000, 30*60*1000) },
            { TaskDelayItem.Somewhen, Tuple.Create(35*60*1000, 60*60*1000) },
            { TaskDelayItem.OneDay, Tuple.Create(24*60*60*1000, 25*60*60*1000) }
        };
        /// <summary>
        /// A single shared Random is used. It is not locked, so concurrent Get calls share it
        /// without synchronization.
        /// </summary>
        private static readonly Random Rnd = new Random();

        /// <summary>
        /// Gets delay value for a task
        /// </summary>
        /// <param name="item">type of delay</param>
        /// <returns>delay</returns>
        public static int Get(TaskDelayItem item)
        {
            // An item missing from Items throws KeyNotFoundException.
            var timeIntevals = Items[item];
            var ts = Rnd.Next(timeIntevals.Item1, timeIntevals.Item2);

            Log.Info(LogModule.Migration, $"Delaying task for {ts} mseconds (item: {item})");
            return ts;
        }

        /// <summary>
        /// Sleeps task thread
        /// </summary>
        /// <param name="waitHandle"></param>
        /// <param name="item"></param>
        public static void Wait(WaitHandle waitHandle, TaskDelayItem item)
        {
            // This returns early if the handle is signalled before the delay ends.
            waitHandle.WaitOne(Get(item));
        }

        /// <summary>
        /// Sleeps task thread
        /// </summary>
        /// <param name="token"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool Wait(CancellationTokenSource token, TaskDelayItem item)
        {
            token.Token.WaitHandle.WaitOne(Get(item));

            // This returns false when cancelled, either because the wait ended on the token or
            // because cancellation came right after a timeout.
            return !token.IsCancellationRequested;
        }
    }
}
