/*
 * Immutable result of an install or uninstall step: its outcome, whether a restart is required,
 * the exit code and optional error messages.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    public class OperationResult
    {
        public OperationResult(OperationOutcome outcome, bool isRestartRequired, int exitCode, string[] errors = null)
        {
            this.Outcome = outcome;
            this.IsRestartRequired = isRestartRequired;
            this.ExitCode = exitCode;
            // Errors stays null when the argument is omitted, unlike DefaultFailed, which uses an
            // empty array.
            this.Errors = errors;
        }

        /// <summary>
        /// A single shared instance, returned on every access, with exit code -1 and an empty error
        /// array.
        /// </summary>
        public static OperationResult DefaultFailed { get; } = new OperationResult(OperationOutcome.Failed, false, -1, new string[0]);

        public OperationOutcome Outcome { get; }

        public bool IsRestartRequired { get; }

        public int ExitCode { get; }
        
        public string[] Errors { get; }

        /// <summary>
        /// Equality compares only Outcome and IsRestartRequired, so results that differ in exit
        /// code or errors still compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is OperationResult ))
            {
                return false;
            }
            return this.Outcome == (obj as OperationResult).Outcome
                   && this.IsRestartRequired == (obj as OperationResult).IsRestartRequired;
        }

        public override int GetHashCode()
        {
            // The hash combines the same two fields that Equals compares, so equal results always
            // hash alike.
            return this.Outcome.GetHashCode() ^ this.IsRestartRequired.GetHashCode();
        }
    }
}
