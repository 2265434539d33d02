namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// Creates secure runners.
	/// </summary>
	public interface ISecureRunnerFactory
	{
		/// <summary>
		/// Creates a new runner.
		/// </summary>
		IRunner Create();
	}
}
