using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper.Retry
{
	/// <summary>
	/// Executes functions with retries on failure.
	/// </summary>
	public interface IRetryPolicy
	{
		/// <summary>
		/// Executes <paramref name="func"/>, retrying when it throws.
		/// </summary>
		/// <typeparam name="T">The result type.</typeparam>
		/// <param name="func">The function to execute.</param>
		/// <param name="maxRetries">The maximum number of retries.</param>
		/// <param name="delayIncrease">By how much the delay grows between retries.</param>
		/// <param name="onRetry">Called with the exception and the retry number before each retry.</param>
		/// <returns>The result of <paramref name="func"/>.</returns>
		T Execute<T>(Func<T> func, int maxRetries, TimeSpan delayIncrease, Action<Exception, int> onRetry);
	}
}
