/*
 * Carries the outcome of one package download to event handlers and turns it into a log line. Both
 * shorter constructors funnel into the full one. The first is for outcomes with no transfer data:
 * it takes the package's first download URI as the source and uses zero time and byte counts. The
 * second copies every field from a lower-level FinishedEventArgs. ToLogMessage combines the state
 * wording, the byte count and the time, and adds the error text for any state other than Success.
 */
using System;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download;
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	public class DownloadFinishedEventArgs : EventArgs
	{
		/// <summary>
		/// FirstOrDefault gives a null DownloadSource when the package lists no download URIs.
		/// </summary>
		public DownloadFinishedEventArgs(
			ApplicationPackageInfo packageInfo,
			FinishedDownloadState state,
			string error)
			: this(
				packageInfo,
				state,
				packageInfo.DownloadInfo.DownloadUris.FirstOrDefault(),
				error,
				TimeSpan.Zero,
				0,
				0)
		{ }

		/// <summary>
		/// The guard on finishedEventArgs runs inside the first argument expression, so the other
		/// members are read only after it has passed.
		/// </summary>
		public DownloadFinishedEventArgs(ApplicationPackageInfo packageInfo, FinishedEventArgs finishedEventArgs)
			: this(packageInfo,
				Guard.NotNull(finishedEventArgs, nameof(finishedEventArgs)).State,
				finishedEventArgs.Source,
				finishedEventArgs.Error,
				finishedEventArgs.DownloadTime,
				finishedEventArgs.BytesReceived,
				finishedEventArgs.BytesTotal)
		{ }

		public DownloadFinishedEventArgs(
			ApplicationPackageInfo packageInfo,
			FinishedDownloadState state,
			Uri downloadSource,
			string error,
			TimeSpan downloadTime,
			long bytesReceived,
			long bytesTotal)
		{
			PackageInfo = Guard.NotNull(packageInfo, nameof(packageInfo));
			DownloadSource = downloadSource;
			Error = error;
			State = state;
			DownloadTime = downloadTime;
			BytesReceived = bytesReceived;
			BytesTotal = bytesTotal;
		}

		public ApplicationPackageInfo PackageInfo { get; }

		public FinishedDownloadState State { get; }

		public Uri DownloadSource { get; }

		public string Error { get; }
		public TimeSpan DownloadTime { get; }
		public long BytesReceived { get; }
		public long BytesTotal { get; }

		/// <summary>
		/// Any state other than Success or Cancelled, TryNextUrl included, reads as "failed".
		/// </summary>
		private string DownloadStateAsString =>
			State == FinishedDownloadState.Success ? "finished" :
			State == FinishedDownloadState.Cancelled ? "cancelled" :
			"failed";

		public string ToLogMessage()
		{
			// Example: TryNextUrl with a null Error, 0 bytes and zero time gives "Download failed
			// for <id>. Downloaded 0 bytes in 00:00:00. Error: N/A. Trying next url".
			var errorInformation = State == FinishedDownloadState.Success ? string.Empty : $" Error: {Error ?? "N/A"}.";
			var nextStep = State == FinishedDownloadState.TryNextUrl ? " Trying next url" : string.Empty;
			return $"Download {DownloadStateAsString} for {PackageInfo.PackageId}. " +
			       $"Downloaded {BytesReceived} bytes in {DownloadTime}.{errorInformation}{nextStep}";
		}
	}
}
