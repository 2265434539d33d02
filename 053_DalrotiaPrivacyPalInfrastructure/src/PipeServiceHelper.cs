/*
 * Helpers for callers of the pipe services: a polling loop that waits for a long-running query to
 * finish, and a check through Win32 WaitNamedPipe whether a local named pipe is available.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infrastructure.Communication.Interface;

namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes
{
	public static class PipeServiceHelper
	{
		public const int DefaultPollIntervall = 200;

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		private static extern bool WaitNamedPipe(string lpNamedPipeName, uint nTimeOut);

		/// <summary>
		/// Polls until the response is neither Empty nor InProgress. With timeout 1000 and interval
		/// 200 there are five polls before the timeout exception; int.MinValue is never decremented
		/// and waits forever, and zero or other negatives throw at once. Null results retry after
		/// 50 ms without using up the timeout, and an eleventh null in total throws.
		/// </summary>
		public static DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, int timeout, Action<DefaultResponse> loopAction = null)
		{
			Log.Verbose(LogModule.PipeClient, "WaitForQueryResult...");
			int num = 0;
			while (timeout == int.MinValue || timeout > 0)
			{
				DefaultResponse defaultResponse = poll();
				if (defaultResponse == null)
				{
					Log.Warning(LogModule.PipeClient, "WaitForQueryResult NULL result");
					if (num >= 10)
					{
						throw new Exception("WaitForQueryResult NULL result " + poll.Method.Name);
					}
					Thread.Sleep(50);
					num++;
					continue;
				}
				if (defaultResponse.Response != EResponse.Empty && defaultResponse.Response != EResponse.InProgress)
				{
					Log.Verbose(LogModule.PipeClient, "...WaitForQueryResult");
					return defaultResponse;
				}
				if (loopAction != null)
				{
					loopAction(defaultResponse);
				}
				Thread.Sleep(pollIntervall);
				if (timeout > int.MinValue + pollIntervall)
				{
					timeout -= pollIntervall;
				}
			}
			Log.Error(LogModule.PipeClient, "WaitForQueryResult Timeout: " + poll.Method.Name);
			throw new Exception("Timeout: " + poll.Method.Name);
		}

		public static bool PipeExists(string pipeName, uint timeout = 0)
		{
			bool result = WaitNamedPipe("\\\\.\\pipe\\" + pipeName, timeout);
			return result;
		}
	}
}
