using System;
using System_Exception = System.Exception;

namespace Dalrotia.Optimizer.Infrastructure.Exception
{
    /// <summary>
    /// Optional service; the dialogs check it is registered before resolving it.
    /// </summary>
    public interface IExceptionRulesService
    {
        /// <summary>
        /// Can the exception service handle an exception?
        /// </summary>
        /// <param name="exception">The exception to handle.</param>
        /// <returns>The hint</returns>
        ProblemSolutionHint CanHandleException(System_Exception exception);

        /// <summary>
        /// Returns the result.
        /// </summary>
        /// <param name="solutionHint">The solution hint</param>
        /// <returns>The result of the solution hint.</returns>
        ProblemSolutionAttemptResult TryFixProblem(ProblemSolutionHint solutionHint);
    }
}
