namespace Dalrotia.Spotlight.Bootstrapper.Engine.Statistics
{
	/// <summary>
	/// Provides weekly stat information over update attempts.
	/// </summary>
	public interface IWeeklyUpdateStats
	{
		/// <summary>
		/// Increments the attempts count. If the given update fail key does not exist, inits it to zero.
		/// </summary>
		void IncrementAttempts(string oldVersion, string newVersion);

		/// <summary>
		/// Retrieves the attempted update version stored. Returns empty, when key was not found.
		/// <br/>
		/// <br/>Returns empty when no update was attempted or the update info was cleared.
		/// </summary>
		string GetAttemptedUpdateVersion();

		/// <summary>
		/// Increments the failures count.
		/// </summary>
		void IncrementFailures();
	}
}
