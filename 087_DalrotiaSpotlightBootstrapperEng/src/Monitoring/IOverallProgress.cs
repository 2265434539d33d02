using System;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring
{
	/// <summary>
	/// The lifecycle of a progress task, in order: Pending, then Running, then Finished.
	/// </summary>
	public enum TaskState
	{
		Pending,
		Running,
		Finished
	}

	/// <summary>
	/// Combines the tasks' progress into one overall percentage.
	/// </summary>
	public interface IOverallProgress
	{
		/// <summary>
		/// Overall progress percent.
		/// </summary>
		double Percent { get; }

		/// <summary>
		/// Occurs when progress is changed.
		/// </summary>
		event EventHandler<OverallProgressChangedEventArgs> Changed;

		/// <summary>
		/// Resets the progress and offset.
		/// </summary>
		void Reset();

		/// <summary>
		/// Resets the offset back to 0.
		/// </summary>
		void ResetOffset();

		/// <summary>
		/// Replaces all existing tasks with the current one.
		/// </summary>
		/// <param name="tasks">New tasks.</param>
		void AddTasks(IEnumerable<TaskBase> tasks);
	}
}
