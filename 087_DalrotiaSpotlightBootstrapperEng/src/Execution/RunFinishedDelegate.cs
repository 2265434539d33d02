namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// Called when a run finished.
	/// </summary>
	/// <param name="exitCode">The process exit code.</param>
	/// <param name="isRestartAllowed">Whether a restart is allowed.</param>
	public delegate void RunFinishedDelegate(int exitCode, bool isRestartAllowed);
}
