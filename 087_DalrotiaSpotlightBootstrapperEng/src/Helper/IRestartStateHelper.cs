namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Provides methods for restart monitoring
	/// </summary>
	public interface IRestartStateHelper
	{
		/// <summary>
		/// Gets a value indicating whether a system restart would be attempted on current start.
		/// </summary>
		bool IsRebootRequiredByLastStart { get; }

		/// <summary>
		/// Gets a value indicating whether a system restart has been performed since last start.
		/// </summary>
		bool IsRebootPerformedSinceLastStart { get; }

		/// <summary>
		/// Sets the state to indicate that after the next system restart the application should resume operation.
		/// </summary>
		void SetRestartRequiredState();

		/// <summary>
		/// Resets the restart required state.
		/// </summary>
		void ResetRestartRequiredState();
	}
}
