namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	/// <summary>
	/// Provides locking capability to a file.
	/// </summary>
	public interface IFileLocker
	{
		/// <summary>
		/// Provides a handle that can lock a given file with file read access only.
		/// </summary>
		/// <param name="fileName">The file that will get read access handle.</param>
		/// <returns>An <see cref="IFileLockHandle"/> instance controlling the file's lock.</returns>
		IFileLockHandle SetReadAccess(string fileName);
	}
}
