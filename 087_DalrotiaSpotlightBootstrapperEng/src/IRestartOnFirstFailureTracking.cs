namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
	/// <summary>
	/// A tracking mechanism that is used to determine whether this engine operation
	/// <br/>was restarted because a failure occurred, or due to a user initiated event.
	/// </summary>
	public interface IRestartOnFirstFailureTracking
	{
		/// <summary>
		/// Whether the machine was automatically restarted as a result of the given failure.
		/// </summary>
		/// <param name="installResult">The install or uninstall result.</param>
		/// <returns><c>true</c> if no failures have occured and the machine was restarted after the first failure.</returns>
		/// <returns><c>false</c> when a failure occurred that resulted in a restart.</returns>
		bool WasRestartedOnFailure(EngineOperationResult installResult);
	}
}
