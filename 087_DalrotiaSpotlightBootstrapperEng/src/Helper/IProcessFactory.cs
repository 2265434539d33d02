using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Provides methods to creates an instance of <see cref="IProcess"/>.
	/// </summary>
	public interface IProcessFactory
	{
		/// <summary>
		/// Creates a new instance using the given arguments.
		/// </summary>
		/// <param name="path">The path file name.</param>
		/// <param name="arguments">The arguments.</param>
		/// <param name="useShellExecute">Runs the Processes in a Shell with a possibility to start with "Run as Administrator"</param>
		/// <returns><see cref="IProcess"/> instance using the given arguments.</returns>
		IProcess Create(string path, string arguments = null, bool useShellExecute = false);

		/// <summary>
		/// Creates a new instance using the given arguments.
		/// </summary>
		/// <param name="path">The path file name.</param>
		/// <param name="arguments">The arguments.</param>
        /// <param name="environmentVariables">Sets environment variables that will be available in the started process.</param>
		/// <returns><see cref="IProcess"/> instance using the given arguments.</returns>
		IProcess Create(string path, string arguments, Dictionary<string,string> environmentVariables);

		/// <summary>
		/// Creates a new instance using the given arguments, and starts the process
		/// </summary>
		/// <param name="path">The path file name.</param>
		/// <param name="arguments">The arguments.</param>
		/// <param name="useShellExecute">Runs the Processes in a Shell with a possibility to start with "Run as Administrator"</param>
		/// <returns><see cref="IProcess"/> instance using the given arguments.</returns>
		IProcess CreateStarted(string path, string arguments = null, bool useShellExecute = false);

		/// <summary>
		/// Creates an unelevated process. Useful to have when you launcher need listen to a browser protocol in "medium" using HttpListener.
		/// Can be used only when current process is elevated 
		/// </summary>
		/// <param name="path">The path file name.</param>
		/// <param name="arguments">The arguments.</param>
		/// <returns><see cref="IProcess"/> instance using the given arguments.</returns>
		IProcess CreateUnElevatedStarted(string path, string arguments = null);

		/// <summary>
		/// Gets an array of <see cref="IProcess"/> instances that are running the resources of a specified process name, in this machine.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>An array of <see cref="IProcess"/> instances that are running the resources of a specified process name, on this machine.</returns>
		IEnumerable<IProcess> GetByName(string name);

		/// <summary>
		/// Gets <see cref="IProcess"/> instance used to host the current process.
		/// </summary>
		/// <returns>Current running <see cref="IProcess"/> instance.</returns>
		IProcess GetCurrent();

		/// <summary>
		/// Gets an enumeration <see cref="IProcess"/> instances that are running from the given executable file.
		/// </summary>
		/// <param name="path">Executable file full path</param>
		/// <returns>An enumeration <see cref="IProcess"/> instances that are running from the given executable file.</returns>
		IEnumerable<IProcess> GetByExecutableFilePath(string path);
	}





}
