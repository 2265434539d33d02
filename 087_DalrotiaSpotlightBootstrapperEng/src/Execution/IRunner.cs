using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// Runs a process described by an <see cref="IRunContext"/>.
	/// </summary>
	public interface IRunner : IDisposable
	{
		/// <summary>
		/// Runs the process.
		/// </summary>
		/// <param name="context">Describes the process to run.</param>
		/// <param name="onExitCallback">Called when the process finishes.</param>
		/// <returns>Whether the process was started.</returns>
		bool Run(IRunContext context, RunFinishedDelegate onExitCallback);

		/// <summary>
		/// Cancels the running process.
		/// </summary>
		void Cancel();
	}
}
