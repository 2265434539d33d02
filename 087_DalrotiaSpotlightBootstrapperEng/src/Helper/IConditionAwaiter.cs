using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Allows to await certain conditions.
	/// </summary>
	internal interface IConditionAwaiter
	{
		/// <summary>
		/// Awaits for a custom condition. Times out if <paramref name="timeout"/> is exceeded.
		/// </summary>
		/// <param name="condition">Awaited condition.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="checkInterval">How often to check for <paramref name="condition"/>.</param>
		/// <returns><c>True</c> if <paramref name="condition"/> is met; otherwise <c>false</c>.</returns>
		bool Await(Func<bool> condition, TimeSpan timeout, TimeSpan checkInterval);
	}
}
