using System;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper.Retry
{
	/// <summary>
	/// Implement linear retry policy to perform a retrial of the execution for a maximum number of times with a longer delay each time
	/// </summary>
	[ExportEx(typeof(IRetryPolicy), IfAlreadyExported.AppendNotKeyed)]
	internal class LinearRetryPolicy : IRetryPolicy
	{
		private readonly IThread _thread;

		public LinearRetryPolicy(IThread thread)
		{
			_thread = thread;
		}

		/// <summary>
		/// Runs func up to maxRetries + 1 times and rethrows the last exception once retries are
		/// used up; zero or negative maxRetries means a single attempt.
		/// </summary>
		public T Execute<T>(Func<T> func, int maxRetries, TimeSpan delayIncrease, Action<Exception, int> onRetry)
		{
			var retries = 0;
			while (true)
			{
				try
				{
					return func();
				}
				catch (Exception exception)
				{
					if (retries >= maxRetries)
					{
						throw;
					}

					retries++;
					onRetry?.Invoke(exception, retries);
					// The pause grows linearly with the retry number, e.g. a 2 s increase gives 2
					// s, 4 s, 6 s.
					_thread.Sleep(TimeSpan.FromSeconds(delayIncrease.TotalSeconds * retries));
				}
			}
		}
	}
}
