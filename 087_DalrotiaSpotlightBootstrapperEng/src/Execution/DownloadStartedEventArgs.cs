/*
 * Announces that a package download has begun from a given source. Both the package and the source
 * URI are guarded against null, unlike the finished event, whose source may be null.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	public class DownloadStartedEventArgs : EventArgs
	{
		public ApplicationPackageInfo PackageInfo { get; }

		public Uri DownloadSource { get; }

		public DownloadStartedEventArgs(ApplicationPackageInfo packageInfo, Uri downloadSource)
		{
			PackageInfo = Guard.NotNull(packageInfo, nameof(packageInfo));
			DownloadSource = Guard.NotNull(downloadSource, nameof(downloadSource));
		}
	}
}
