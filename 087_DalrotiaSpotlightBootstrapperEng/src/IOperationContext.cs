namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
	/// <summary>
	/// Provides the context for an ongoing operation.
	/// <br/>
	/// An operation may contain multiple retries, and each
	/// <br/>package may have a different set of retries.
	/// </summary>
	public interface IOperationContext
	{
		/// <summary>
		/// Initializes the context for the given operation.
		/// </summary>
		void Initialize(OperationType operationType);

		/// <summary>
		/// Uninitializes the context of the given operation.
		/// </summary>
		void Uninitialize(OperationType operationType);

		/// <summary>
		/// Whether the currently ongoing operation is a retry of a previous failure.
		/// </summary>
		bool IsRetry { get; }

		/// <summary>
		/// The number of attempts during an operation, specific at the <see cref="OperationType"/> level.<br/>
		/// Attempts last until an operation fails or succeeds.
		/// </summary>
		int Attempt { get; }

		/// <summary>
		/// The currently ongoing operation.
		/// </summary>
		OperationType OperationType { get; }
	}
}
