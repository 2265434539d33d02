/*
 * Holds one progress report for a package as a snapshot that cannot change. Only the package is
 * checked for null. The percentage and byte counts are stored exactly as given, and the nullable
 * speed and remaining time are passed through unchanged.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	public class DownloadProgressChangedEventArgs : EventArgs
	{
		public ApplicationPackageInfo PackageInfo { get; }

		public long BytesReceived { get; }

		public long TotalBytesToReceive { get; }

		public double? Speed { get; }

		public TimeSpan? RemainingTime { get; }

		public int ProgressPercentage { get; }

		public DownloadProgressChangedEventArgs(
			ApplicationPackageInfo packageInfo,
			int progressPercentage,
			long bytesReceived,
			long totalBytesToReceive,
			double? speed,
			TimeSpan? remainingTime)
		{
			PackageInfo = Guard.NotNull(packageInfo, nameof(packageInfo));
			BytesReceived = bytesReceived;
			TotalBytesToReceive = totalBytesToReceive;
			Speed = speed;
			RemainingTime = remainingTime;
			ProgressPercentage = progressPercentage;
		}
	}
}
