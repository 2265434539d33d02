using Dalrotia.FileDownloader;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download
{
	/// <summary>
	/// Provides factory for <see cref="IFileDownloader"/>.
	/// </summary>
	public interface IDownloaderFactory
	{
		/// <summary>
		/// Creates a new <see cref="IFileDownloader"/> instance and configures it.
		/// </summary>
		/// <returns><see cref="IFileDownloader"/>implementation.</returns>
		IFileDownloader Create();
	}

	/// <summary>
	/// Download state of a file
	/// </summary>
	public enum FinishedDownloadState
	{
		/// <summary>
		/// TryNextUrl tells the caller to go on to the next download source instead of ending the
		/// download as failed.
		/// </summary>
		Success,
		Fail,
		Cancelled,
		TryNextUrl,
		SignatureVerificationFailed
	}
}
