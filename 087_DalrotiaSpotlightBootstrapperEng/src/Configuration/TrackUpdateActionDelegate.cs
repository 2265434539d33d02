namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
	/// <summary>
	/// Tracks the outcome of an update attempt.
	/// </summary>
	/// <param name="result">The result of the update.</param>
	/// <param name="oldVersion">The version before the update.</param>
	/// <param name="newVersion">The version the update attempted to install.</param>
	public delegate void TrackUpdateActionDelegate(EngineOperationResult result, string oldVersion, string newVersion);
}
