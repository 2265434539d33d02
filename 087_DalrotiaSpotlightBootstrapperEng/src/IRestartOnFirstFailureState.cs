namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
	/// <summary>
	/// The state of the reboot on first failure mechanism.
	/// </summary>
	internal interface IRestartOnFirstFailureState
	{
		/// <summary>
		/// Moves the first-failure tracking on to its next failure status.
		/// </summary>
		void SetNextFailureStatus();

		/// <summary>
		/// Reports whether a first failure has already been recorded.
		/// </summary>
		bool HasFirstFailureOccurred();
	}
}
