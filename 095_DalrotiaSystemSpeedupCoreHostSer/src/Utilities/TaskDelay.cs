/*
 * Picks a random delay in milliseconds from a range set per delay level and logs it. Callers can
 * then wait that long on a wait handle or a cancellation token, and the wait ends early when
 * either is signalled.
 */
using Dalrotia.Optimizer.Common.Tools;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public static class TaskDelay
    {
        /// <summary>
        /// Each pair is a lower and an upper bound in milliseconds; a level missing from this table
        /// makes Get throw KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<TaskDelayItem, Tuple<int, int>> Items = new Dictionary<TaskDelayItem, Tuple<int, int>>
                                                                        {
                                                                            {TaskDelayItem.Immediate, Tuple.Create(1000, 5000)},
                                                                            {TaskDelayItem.ShortDelay, Tuple.Create(10000, 15000)},
                                                                            {TaskDelayItem.MediumDelay, Tuple.Create(300000, 420000)}, // 5, 7 min
                                                                            {TaskDelayItem.LongDelay, Tuple.Create(900000, 1800000)}, // 15, 30 min
                                                                            {TaskDelayItem.Somewhen, Tuple.Create(2100000, 3600000)}, // 35, 60 min
                                                                            {TaskDelayItem.OneDay, Tuple.Create(86400000, 90000000)} // 24 hours, 25 hours
                                                                        };
        static readonly Random Rnd = new Random();

        public static int Get(TaskDelayItem item)
        {
            var delayDefinition = Items[item];
            // Random.Next excludes the upper bound, so ShortDelay gives 10000 to 14999 ms.
            var delayTime = Rnd.Next(delayDefinition.Item1, delayDefinition.Item2);
            Log.Info(LogModule.HostServices, $"Delaying task for {delayTime} mseconds (item: {item})", false);
            return delayTime;
        }

        public static void Wait(WaitHandle waitHandle, TaskDelayItem item)
        {
            // The wait ends early when the handle is signalled, and which way it ended is not
            // reported.
            waitHandle.WaitOne(Get(item));
        }

        public static bool Wait(CancellationTokenSource token, TaskDelayItem item)
        {
            token.Token.WaitHandle.WaitOne(Get(item));
            // True when the full delay passed without cancellation, false when the token was
            // cancelled, including before the wait began.
            return !token.IsCancellationRequested;
        }
    }
}
