using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Wraps the machine environment so that OS checks and path lookups can be replaced in tests.
	/// </summary>
	public interface IEnvironment
	{
		/// <summary>
		/// Reports the bitness of the operating system, not of this process.
		/// </summary>
		bool Is64BitOperatingSystem { get; }

		/// <summary>
		/// Gets a value indicating whether the current process is running on an ARM64 operating system, including emulated processes.
		/// </summary>
		bool IsArm64OperatingSystem { get; }

		OperatingSystem OSVersion { get; }

		string SystemDirectory { get; }

		string ProgramFilesPath { get; }

		/// <summary>
		/// The Program Files path that matches the OS architecture, unlike ProgramFilesPath.
		/// </summary>
		string OsArchitectureDependentProgramFilesPath { get; }

		string NewLine { get; }

		string GetFolderPath(Environment.SpecialFolder specialFolder);

		string GetEnvironmentVariable(string variable);

		string[] GetCommandLineArgs();

		/// <summary>
		/// Expands %VAR% tokens in the given text.
		/// </summary>
		string ExpandEnvironmentVariables(string name);
	}
}
