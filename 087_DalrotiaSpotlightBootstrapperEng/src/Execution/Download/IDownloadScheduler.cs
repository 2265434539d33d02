using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download
{
	/// <summary>
	/// The status of the download timers.
	/// </summary>
	public enum DownloadStatus
	{
		/// <summary>
		/// Neither the regular download or the stuck downloads are being monitored.
		/// </summary>
		Idle,

		/// <summary>
		/// The regular download timer is being monitored continuously.
		/// </summary>
		Downloading,

		/// <summary>
		/// The stuck timer is being monitored continuously, meaning a previous
		/// <br/>download attempt failed.
		/// </summary>
		Stuck,
		Paused = Stuck // as the progress page names it: downloads wait for the connection
	}

	/// <summary>
	/// Processes downloading items from an in-memory queue
	/// </summary>
	public interface IDownloadScheduler
	{
		/// <summary>
		/// Occurs when a download is added in queue
		/// </summary>
		event EventHandler<StartedEventArgs> Started;

		/// <summary>
		/// Occurs when download progress is changed
		/// </summary>
		event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		/// <summary>
		/// Occurs when the download of a file finished.
		/// <br/>
		/// <br/>IMPORTANT: this event is never unregistered.<br/>
		/// There is some logic to skip logging as a result of the <c>HasFinishedDownloads</c> method.
		/// </summary>
		event EventHandler<FinishedEventArgs> Finished;

		/// <summary>
		/// Starts download a file.
		/// </summary>
		/// <param name="downloadInfo">Contains required information for downloading a file</param>
		/// <param name="optional">When false maximum attempts are performed otherwise none</param>
		void Enqueue(DownloadInfo downloadInfo, bool optional = false);

		/// <summary>
		/// Cancel all operations asynchronously
		/// </summary>
		void Cancel();
	}
}
