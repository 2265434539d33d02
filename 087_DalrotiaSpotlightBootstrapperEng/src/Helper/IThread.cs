using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Providues means to control the current on which we are executing, in a wrapped abstraction.
	/// </summary>
	public interface IThread
	{
		/// <summary>
		/// Sleeps for the given period of time.
		/// </summary>
		/// <param name="timeout">The duration to wait.</param>
		void Sleep(TimeSpan timeout);

		/// <summary>
		/// Sleep until the given time is reached.<br/>
		/// Immediately resumes if the time given has already passed.
		/// </summary>
		/// <param name="time">The time to wait for.</param>
		void SleepUntil(DateTime time);
	}
}
