/*
 * Carries what a rules service offers for an exception: the exception, an optional fix delegate
 * and the texts a dialog shows. The outcome of an attempt comes back as a
 * ProblemSolutionAttemptResult.
 */
using System_Exception = System.Exception;

namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    public class ProblemSolutionHint
    {
        public ProblemSolutionHint(System_Exception exception, System.Func<ProblemSolutionHint, ProblemSolutionAttemptResult> solutionMethod)
        {
            this.AutomaticFix = false;
            this.Exception = exception;
            this.SolutionMethod = solutionMethod;
            // These default button texts stay unless the rules service overrides them.
            this.FixButtonText = "OK";
            this.CancelButtonText = "Shutdown Application";
        }

        /// <summary>
        /// A hint with a null solution method counts as unable to handle the problem.
        /// </summary>
        public bool CanHandle { get { return this.SolutionMethod != null; } }
        public string UserMessage { get; set; }
        public string UserTitle { get; set; }
        public string FixButtonText { get; set; }
        public string CancelButtonText { get; set; }



        public bool AutomaticFix { get; set; }

        public System_Exception Exception { get; private set; }

        public System.Func<ProblemSolutionHint, ProblemSolutionAttemptResult> SolutionMethod { get; private set; } 
    }

    public class ProblemSolutionAttemptResult
    {
        public bool IsFixed { get; set; }

        public string UserMessage { get; set; }

        public string UserTitle { get; set; }
    }
}
