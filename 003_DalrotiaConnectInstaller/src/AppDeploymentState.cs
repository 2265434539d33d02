namespace Dalrotia.Connect.Installer
{
	public enum AppDeploymentState
	{
		/// <summary>
		/// Installation is not started.
		/// </summary>
		NotStarted,
		/// <summary>
		/// Installation is started. Download is about to start.
		/// </summary>
		Started,
		/// <summary>
		/// Installation is skipped, because product is already installed.
		/// </summary>
		Skipped,
		/// <summary>
		/// Downlload is in progress.
		/// </summary>
		Downloading,
		/// <summary>
		/// Download failed.
		/// </summary>
		DownloadFailed,
		/// <summary>
		/// Installation is in progress.
		/// </summary>
		Installing,
		/// <summary>
		/// Installation failed.
		/// </summary>
		InstallationFailed,
		/// <summary>
		/// Installation is canceled.
		/// </summary>
		Canceled,
		/// <summary>
		/// Installation is finished.
		/// </summary>
		Finished
	}

	public static class AppDeploymentStateExtensions
	{
		/// <summary>
		/// Method returns whether given installation state is final (no progress expected) or not
		/// </summary>
		public static bool IsFinished(this AppDeploymentState state)
		{
			// Failed, canceled and skipped states count as final, so the product is done either
			// way.
			return state == AppDeploymentState.Finished ||
				state == AppDeploymentState.Skipped ||
				state == AppDeploymentState.Canceled ||
				state == AppDeploymentState.DownloadFailed ||
				state == AppDeploymentState.InstallationFailed;
		}

		/// <summary>
		/// Method returns whether given installation state is progress type or not.
		/// </summary>
		public static bool IsProgress(this AppDeploymentState state)
		{
			// Canceled is in both this list and IsFinished, so a caller that checks both gets true
			// twice for Canceled.
			return state == AppDeploymentState.Started ||
				state == AppDeploymentState.Downloading ||
				state == AppDeploymentState.Installing ||
				state == AppDeploymentState.Canceled;
		}
	}
}
