namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.ErrorReporting
{
	/// <summary>
	/// Reports process installer or uninstaller execution error information
	/// </summary>
	public interface IErrorReporter
	{
		/// <summary>
		/// Reports process fail information
		/// </summary>
		/// <param name="errorReportData">Contains information about the process failure</param>
		void Report(ErrorReportData errorReportData);
	}
}
