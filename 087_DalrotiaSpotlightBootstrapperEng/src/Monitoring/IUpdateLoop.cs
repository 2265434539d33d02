namespace Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring
{
	/// <summary>
	/// Represents a loop that ensures a certain <see cref="LoopAction"/> is performed repeatedly
	/// <br/>at a given interval.
	/// </summary>
	internal interface IUpdateLoop
	{
		/// <summary>
		/// Ensures that the loop is running.<br/>
		/// Useful for starting a loop and not having to worry about a check.
		/// </summary>
		void EnsureRunning();
	}
}
