using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting
{
	/// <summary>
	/// Collects error messages related to installable application. 
	/// </summary>
	public interface ILogErrorCollector
	{
		/// <summary>
		/// Collects error messages given <see cref="LogFileLocation"/> settings for <see cref="IInstaller"/>.
		/// </summary>
		/// <param name="detectionStrategy">Strategy to detect fail reason.</param>
		/// <param name="fileLocation">Describes location of log file produced by an installer.</param>
		/// <returns>Array of strings that contains failure causes.</returns>
		string[] CollectErrorLines(ILogErrorDetectionStrategy detectionStrategy, LogFileLocation fileLocation);
	}
}
