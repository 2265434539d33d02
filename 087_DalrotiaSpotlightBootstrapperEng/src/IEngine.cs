using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
	/// <summary>
	/// Generic engine interface
	/// </summary>
	public interface IEngine
	{
		/// <summary>
		/// Occurs on running operation progress is changed
		/// </summary>
		event EventHandler<OverallProgressChangedEventArgs> OverallProgressChanged;

		/// <summary>
		/// Occurs when running operation is finished
		/// </summary>
		event EventHandler<EngineOperationFinishedEventArgs> Finished;

		/// <summary>
		/// Current progress value in percent
		/// </summary>
		int Progress { get; }
	}
}
