using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring
{
	/// <summary>
	/// The periodic action the update loop runs.
	/// </summary>
	/// <param name="elapsedSincePreviousRun">
	/// The elapsed time from previous run.<br/>
	/// This is influenced by blockages in thread execution. (e.g.: delay, pause, stop)
	/// <br/>These types of values should be taken into consideration before performing an action
	/// <br/>that relies on this metric.
	/// </param>
	public delegate void LoopAction(TimeSpan elapsedSincePreviousRun);

	/// <summary>
	/// Provides methods to create <see cref="IUpdateLoop"/> instances.
	/// </summary>
	internal interface IUpdateLoopFactory
	{
		/// <summary>
		/// Creates a new instance with the given arguments.
		/// </summary>
		/// <param name="predicate">
		/// When running the action, this predicate will be used as a condition
		/// <br/>to determine whether or not to run the given action.
		/// </param>
		/// <param name="action">
		/// The actual action to run repeatedly at a given time interval.
		/// </param>
		/// <returns></returns>
		IUpdateLoop Create(Func<bool> predicate, LoopAction action, TimeSpan interval);
	}
}
