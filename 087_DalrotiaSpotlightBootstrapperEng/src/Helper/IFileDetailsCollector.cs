namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Provides methods to collect details on a file.
	/// </summary>
	public interface IFileDetailsCollector
	{
		/// <summary>
		/// Collects file details.
		/// </summary>
		/// <param name="fileName">The file to collect details about.</param>
		/// <returns>File details.</returns>
		FileDetails Collect(string fileName);
	}
}
