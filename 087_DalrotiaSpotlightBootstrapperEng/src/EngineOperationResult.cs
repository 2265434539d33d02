namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
	/// <summary>
	/// Uniquely identifies operation run result. Is the same across all operations.
	/// </summary>
	public enum EngineOperationResult
	{
		/// <summary>
		/// Engine operation succeded
		/// </summary>
		Success = 0,

		/// <summary>
		/// Downloaded package verification failed
		/// </summary>
		VerificationFailed,

		/// <summary>
		/// Package download failed
		/// </summary>
		DownloadFailed,

		/// <summary>
		/// Package installation failed
		/// </summary>
		InstallationFailed,

		/// <summary>
		/// Package uninstallation failed
		/// </summary>
		UninstallationFailed,

		/// <summary>
		/// Operation was cancelled
		/// </summary>
		Cancelled,

		/// <summary>
		/// Package repair failed
		/// </summary>
		RepairFailed,

		/// <summary>
		/// No action could be taken
		/// </summary>
		NoAction,

		/// <summary>
		/// There was no response from the user.
		/// </summary>
		UserInputTimedOut,
		Error,
		FailWithNotify,
		Failed,
		HealthCheckFailed,
		LaunchFailed,
		Launched,
		Reboot,
		RestartRequired,
		SilentReboot,
		SuccessPendingComponent,
		Cancel = Cancelled,
		Successful = Success,
		UserCancel = Cancelled,
		UserCancelled = Cancelled,
		VerificationError = VerificationFailed,
	}
}
