using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// Creates <see cref="IExecutableProcess"/> instances.
	/// </summary>
	public interface IExecutableProcessFactory
	{
		/// <summary>
		/// Creates a process for an installation.
		/// </summary>
		IExecutableProcess Create(InstallInfo installInfo);

		/// <summary>
		/// Creates a process for an uninstallation.
		/// </summary>
		IExecutableProcess Create(UninstallInfo uninstallInfo);

		/// <summary>
		/// Creates a default process.
		/// </summary>
		IExecutableProcess Create();
	}
}
