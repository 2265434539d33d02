using Dalrotia.Spotlight.Bootstrapper.Engine.Execution;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
	/// <summary>
	/// Decides whether an operation should be retried.
	/// </summary>
	public interface IRetryPolicy
	{
		/// <summary>
		/// Whether the operation that produced <paramref name="operationResult"/> should be retried.
		/// </summary>
		/// <param name="operationResult">The result of the last attempt.</param>
		/// <returns><c>true</c> to retry; otherwise <c>false</c>.</returns>
		bool ShouldRetry(OperationResult operationResult);
	}
}
