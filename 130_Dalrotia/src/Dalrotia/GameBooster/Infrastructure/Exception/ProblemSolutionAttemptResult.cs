/*
 * Holds whether a solution attempt fixed the problem, plus the user-facing title and message.
 */
namespace Dalrotia.GameBooster.Infrastructure.Exception
{
    public class ProblemSolutionAttemptResult
    {
        public bool IsFixed { get; set; }

        public string UserMessage { get; set; }

        public string UserTitle { get; set; }
    }
}
