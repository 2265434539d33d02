using System;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// An executable process that reports its exit code.
	/// </summary>
	public interface IExecutableProcess : IDisposable
	{
		/// <summary>
		/// Starts the process.
		/// </summary>
		/// <param name="path">The executable path.</param>
		/// <param name="arguments">The arguments.</param>
		/// <param name="environmentVariables">Environment variables available in the started process.</param>
		/// <param name="onExitedCallback">Called with the exit code when the process exits.</param>
		void Start(string path, string arguments, Dictionary<string, string> environmentVariables, Action<int> onExitedCallback);

		/// <summary>
		/// Kills the process.
		/// </summary>
		void Kill();
	}
}
