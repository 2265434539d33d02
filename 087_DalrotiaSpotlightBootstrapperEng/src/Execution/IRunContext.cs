using System.Collections.Generic;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// Contains the information required to run a process.
	/// </summary>
	public interface IRunContext
	{
		/// <summary>
		/// The file to run.
		/// </summary>
		FileInfo File { get; }

		/// <summary>
		/// The arguments.
		/// </summary>
		string Arguments { get; }

		/// <summary>
		/// Environment variables available in the started process.
		/// </summary>
		Dictionary<string, string> EnvironmentVariables { get; }

		/// <summary>
		/// The signature check performed before running.
		/// </summary>
		SignatureCheckInfo SignatureCheck { get; }
	}
}
