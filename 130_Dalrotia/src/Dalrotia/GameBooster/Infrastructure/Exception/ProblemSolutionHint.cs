/*
 * Pairs an exception with an optional solution function and the texts shown to the user. CanHandle
 * is true only when a solution function was supplied. The function receives the hint itself and
 * returns a ProblemSolutionAttemptResult.
 */
using System;

namespace Dalrotia.GameBooster.Infrastructure.Exception
{
    public class ProblemSolutionHint
    {
        public bool CanHandle
        {
            get { return SolutionMethod != null; }
        }
        public string UserMessage { get; set; }
        public string UserTitle { get; set; }

        public string FixButtonText { get; set; }
        public string CancelButtonText { get; set; }

        public System.Exception Exception { get; private set; }
        public bool AutomaticFix { get; set; }

        public Func<ProblemSolutionHint,ProblemSolutionAttemptResult> SolutionMethod { get; private set; }

        public ProblemSolutionHint(System.Exception exception, Func<ProblemSolutionHint,ProblemSolutionAttemptResult> solutionMethod)
        {
            // The defaults are no automatic fix and the button texts "OK" and "Shutdown
            // Application". Callers can change these through the public setters; Exception and
            // SolutionMethod stay fixed after construction.
            AutomaticFix = false;
            Exception = exception;

            SolutionMethod = solutionMethod;

            FixButtonText = "OK";
            CancelButtonText = "Shutdown Application";
        }
    }
}
