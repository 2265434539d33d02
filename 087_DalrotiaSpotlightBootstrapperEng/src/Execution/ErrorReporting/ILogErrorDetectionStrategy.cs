using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting
{
	/// <summary>
	/// Provides extraction strategy to detect installer or uninstaller failure reason.
	/// </summary>
	public interface ILogErrorDetectionStrategy
	{
		/// <summary>
		/// Contains information about latest found error.
		/// </summary>
		string LastErrorInfo { get;  }

		/// <summary>
		/// Extracts error lines from given file.
		/// </summary>
		/// <param name="fileName">Path to file to extract error information</param>
		/// <param name="maxLogSize">
		/// Specifies maximum size to read from file.
		/// In some cases produced logfile is very long and has to be limited.
		/// </param>
		/// <returns>An enumeration of extracted errors</returns>
		IEnumerable<string> ExtractFrom(string fileName, int maxLogSize = 8192);
	}
}
