using System;
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Wraps a system process.
	/// </summary>
	public interface IProcess : IDisposable
	{
		/// <summary>
		/// Occurs when the process exits.
		/// </summary>
		event EventHandler Exited;

		/// <summary>
		/// The exit code of the process.
		/// </summary>
		int ExitCode { get; }

		/// <summary>
		/// The path of the process executable.
		/// </summary>
		string FilePath { get; }

		/// <summary>
		/// The process identifier.
		/// </summary>
		int Id { get; }

		/// <summary>
		/// The process name.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// The handle of the main window.
		/// </summary>
		IntPtr MainWindowHandle { get; }

		/// <summary>
		/// The native process handle.
		/// </summary>
		IntPtr Handle { get; }

		/// <summary>
		/// The parent process.
		/// </summary>
		IProcess Parent { get; }

		/// <summary>
		/// Whether the process has exited; <c>null</c> if unknown.
		/// </summary>
		bool? HasExited { get; }

		/// <summary>
		/// Starts the process.
		/// </summary>
		void Start();

		/// <summary>
		/// Waits until the process is idle, at most <paramref name="timeout"/>.
		/// </summary>
		bool WaitForInputIdle(TimeSpan timeout);

		/// <summary>
		/// Waits until the process exits.
		/// </summary>
		void WaitForExit();

		/// <summary>
		/// Waits until the process exits, at most <paramref name="timeout"/>.
		/// </summary>
		bool WaitForExit(TimeSpan timeout);

		/// <summary>
		/// Kills the process.
		/// </summary>
		void Kill();

		/// <summary>
		/// Gets the child processes.
		/// </summary>
		IEnumerable<IProcess> GetChildProcesses();
	}
}
