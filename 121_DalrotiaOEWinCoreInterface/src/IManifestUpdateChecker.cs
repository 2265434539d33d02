using System;

namespace Dalrotia.OE.WinCore.Interface
{
	/// <summary>
	/// Interface to abstract the manifest update checker.
	/// </summary>
	public interface IManifestUpdateChecker : IDisposable
	{
		/// <summary>
		/// Sets up an update check over the specified time interval.
		/// </summary>
		void StartRecurrentUpdateCheck(TimeSpan checkUpdateInterval);

		/// <summary>
		/// Resets the update timer for the given user.
		/// </summary>
		/// <param name="updateInterval">The TimeSpan for the update interval.</param>
		void ResetTimerForUser(string currentLoggedUser, TimeSpan updateInterval);

		/// <summary>
		/// Check for updates.
		/// </summary>
		bool CheckForUpdate(bool sendEmptyManifestChecksum = false); 
	}
}
