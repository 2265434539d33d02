using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
	public class ExitCodeDescription
	{
		public ExitCodeDescription(Int32 exitCode, OperationOutcome outcome, Boolean restartRequired = false)
		{
			ExitCode = exitCode;
			Outcome = outcome;
			RestartRequired = restartRequired;
		}

		public Int32 ExitCode { get; }
		public OperationOutcome Outcome { get; }
		public Boolean RestartRequired { get; }

		/// <summary>The installer's log is written to the bootstrapper log when this code comes back.</summary>
		public Boolean Verbose { get; set; }

		/// <summary>
		/// Two descriptions are equal when exit code, outcome and restart flag all match.
		/// </summary>
		public override Boolean Equals(Object obj)
		{
			// Equals to a null or non-ExitCodeDescription is always false (don't call the base object's Equals as otherwise we'd mix up reference equality with value equality)
			if (!(obj is ExitCodeDescription objAsExitCodeDescription))
			{
				return false;
			}

			return objAsExitCodeDescription.ExitCode == ExitCode
					&& objAsExitCodeDescription.Outcome == Outcome
					&& objAsExitCodeDescription.RestartRequired == RestartRequired;
		}

		public override Int32 GetHashCode()
		{
			// Combines the same three fields Equals compares, so equal descriptions get equal hash
			// codes.
			return ExitCode.GetHashCode() ^ Outcome.GetHashCode() ^ RestartRequired.GetHashCode();
		}
	}
}
