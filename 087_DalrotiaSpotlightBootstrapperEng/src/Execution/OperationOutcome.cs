namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
	/// <summary>
	/// The outcome of an operation.
	/// </summary>
	public enum OperationOutcome
	{
		/// <summary>
		/// Both user-driven outcomes are kept apart from Failed, so a cancellation or a timeout is
		/// not reported as an error.
		/// </summary>
		Succeeded = 0,
		Success = Succeeded,
		Failed = 1,
		UserCancelled = 2,
		UserInputTimedOut = 3,
		Ok = Succeeded,
		Fail = Failed,
		Failure = Failed,
		Meh = 4,
		Retry = 5
	}
}
