namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Provides logging information on the current state of the disk.
	/// </summary>
	public interface IDiskUsageInfoProvider
	{
		/// <summary>
		/// Tries to get the current System Drive (C:\) size, in terms of free disk space.
		/// </summary>
		/// <param name="freeSpaceBytes">The free space occupying the current system drive.</param>
		/// <returns>Whether the value was obtained or not.</returns>
		bool TryGetSystemDiskFreeSpace(out long freeSpaceBytes);

		/// <summary>
		/// Tries to get the size of all contents within the recycle bins.
		/// </summary>
		/// <param name="recycleBinSizeBytes">The total amount of bytes taken by recycle bins.</param>
		/// <returns>Whether the value was obtained or not.</returns>
		bool TryGetRecycleBinSize(out long recycleBinSizeBytes);

		/// <summary>
		/// Tries to get the size any files contained within the <c>%TMP%</c>, <c>%TEMP%</c>
		/// <br/>and <c>%SystemRoot%\Temp</c> folders.
		/// </summary>
		/// <param name="systemDriveTempFolderSizeBytes">The amount of space consumed by the temporary folders.</param>
		/// <returns>Whether the value was obtained or not.</returns>
		bool TryGetSystemDriveFreeableTempFolderSpace(out long systemDriveTempFolderSizeBytes);
	}
}
