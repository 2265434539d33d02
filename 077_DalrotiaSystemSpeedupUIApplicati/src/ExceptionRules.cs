// The exception-rule contracts ExceptionRulesService implements, declared nowhere in SystemSpeedup
// (the Optimizer's 035 and GameBooster's 130 hold their own under their namespaces).
using System;

namespace Dalrotia.SystemSpeedup.Infrastructure.Exception
{
    /// <summary>What the exception handling shows for an exception and how it may be fixed.</summary>
    public class ProblemSolutionHint
    {
        public ProblemSolutionHint(System.Exception exception, Func<ProblemSolutionHint, ProblemSolutionAttemptResult> solutionMethod)
        {
            Exception = exception;
            SolutionMethod = solutionMethod;
        }

        public System.Exception Exception { get; }
        public Func<ProblemSolutionHint, ProblemSolutionAttemptResult> SolutionMethod { get; }
        public bool AutomaticFix { get; set; }
        public string UserTitle { get; set; }
        public string UserMessage { get; set; }
    }

    public class ProblemSolutionAttemptResult
    {
        public bool IsFixed { get; set; }
        public string UserTitle { get; set; }
        public string UserMessage { get; set; }
    }

    public interface IExceptionRulesService
    {
        ProblemSolutionHint CanHandleException(System.Exception exception);
        ProblemSolutionAttemptResult TryFixProblem(ProblemSolutionHint solutionHint);
    }
}
