using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Provides means, in a wrapped abstraction, to run tasks on background threads.
	/// </summary>
	public interface ITaskRunner
	{
		/// <summary>
		/// Tries to run the provided <see cref="T:Action"/> on a background thread.
		/// </summary>
		/// <param name="action">The action to launch.</param>
		void RunOnBackgroundThread(Action action);
	}
}
