using System.Collections.Generic;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// Describes a program to start; the signature check always expects a Dalrotia signature.
	/// </summary>
	public class ApplicationContext : IRunContext
	{
		public ApplicationContext(string fileName, string arguments)
		{
			File = new FileInfo(fileName);
			Arguments = arguments;
		}

		/// <summary>
		/// Empty by default; callers add variables after construction.
		/// </summary>
		public Dictionary<string, string> EnvironmentVariables { get; } = new Dictionary<string, string>();

		public FileInfo File { get; }

		public string Arguments { get; }

		public SignatureCheckInfo SignatureCheck => SignatureCheckInfo.ForDalrotia();
	}
}
