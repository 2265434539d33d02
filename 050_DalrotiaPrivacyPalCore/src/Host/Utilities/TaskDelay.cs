/*
 * Turns a named delay category into a random millisecond wait and logs the chosen value. The waits
 * are done on a WaitHandle or on a cancellation token's handle, so a signal or cancellation ends
 * them early.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using System.Collections.Generic;
using System.Threading;

namespace Dalrotia.PrivacyPal.Core.Host.Utilities
{
	public static class TaskDelay
	{
		private static readonly Dictionary<TaskDelayItem, Tuple<int, int>> Items = 
			new Dictionary<TaskDelayItem, Tuple<int, int>>
		{
			{ TaskDelayItem.Immediate, Tuple.Create(1000, 5000) },
			{ TaskDelayItem.ShortDelay, Tuple.Create(10000, 15000) },
			{ TaskDelayItem.MediumDelay, Tuple.Create(300000, 420000) },
			{ TaskDelayItem.LongDelay, Tuple.Create(900000, 1800000) },
			{ TaskDelayItem.Somewhen, Tuple.Create(2100000, 3600000) },
			{ TaskDelayItem.OneDay, Tuple.Create(86400000, 90000000) }
		};


		private static readonly Random Rnd = new Random();

		public static int Get(TaskDelayItem item)
		{
			var range = Items[item];

			// The upper bound of Random.Next is exclusive, so ShortDelay yields 10000 to 14999 ms.
			var delay = Rnd.Next(range.Item1, range.Item2);

			Log.Info(LogModule.ConsoleLog, string.Format("Delaying task for {0} mseconds (item: {1})", delay, item), false);
			return delay;
		}

		public static void Wait(WaitHandle waitHandle, TaskDelayItem item)
		{
			waitHandle.WaitOne(Get(item));
		}

		/// <summary>
		/// Returns true when the full delay elapsed without cancellation, and false once
		/// cancellation was requested.
		/// </summary>
		public static bool Wait(CancellationTokenSource token, TaskDelayItem item)
		{
			token.Token.WaitHandle.WaitOne(Get(item));
			return !token.IsCancellationRequested;
		}
	}
}
