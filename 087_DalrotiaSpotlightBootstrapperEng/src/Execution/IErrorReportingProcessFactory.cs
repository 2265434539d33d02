namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// Creates runners for the error reporting process.
	/// </summary>
	public interface IErrorReportingProcessFactory
	{
		/// <summary>
		/// Creates a new runner.
		/// </summary>
		IRunner Create();
	}
}
