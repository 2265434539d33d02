/*
 * Turns exceptions into user-facing problem hints and runs whatever fix a hint carries.
 * CanHandleException logs the error and builds a hint without a solution method, so TryFixProblem,
 * given such a hint, falls through to its not-fixed result. Each result built in this class
 * carries the same localized title.
 */
using System;
using System.ServiceProcess;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Application
{
    class ExceptionRulesService : IExceptionRulesService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public ProblemSolutionHint CanHandleException(System.Exception exception)
        {
            Log.Error(LogModule.UI, "ProblemSolutionHint CanHandleException: " + exception.Message + "\n" + exception.StackTrace);
            // The hint is built with a null second argument and AutomaticFix off, and the raw
            // exception message is what the user sees.
            return new ProblemSolutionHint(exception, null)
            { AutomaticFix = false, UserTitle = Localization.QuaneTo, UserMessage = exception.Message};
        }

        private ProblemSolutionAttemptResult tryMoveToOtherSpeedupClient(ProblemSolutionHint arg)
        {
            return new ProblemSolutionAttemptResult() {IsFixed = false, UserMessage = "The problem cannot be fixed.", UserTitle = Localization.QuaneTo};
        }

        public ProblemSolutionAttemptResult TryFixProblem(ProblemSolutionHint solutionHint)
        {
            // When the hint carries its own solution method, that method is called with the hint
            // and its result is returned unchanged.
            if (solutionHint.SolutionMethod != null)
            {
                return solutionHint.SolutionMethod(solutionHint);
            }
            return new ProblemSolutionAttemptResult()
            { IsFixed = false, UserTitle = Localization.QuaneTo, UserMessage = "Unable to fix problem" };
        }

        private ProblemSolutionAttemptResult tryStartWindowsService(ProblemSolutionHint solutionHint)
        {
            using (ServiceController sc = new ServiceController("SpeedupService"))
            {
                try
                {
                    sc.Start();
                    // Start does not wait for the service, so only a status that already reads
                    // Running right after the call counts as fixed. Any exception from starting,
                    // such as a missing service, is swallowed and ends in the not-fixed result
                    // below.
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        return new ProblemSolutionAttemptResult() { IsFixed = true, UserTitle = Localization.QuaneTo, UserMessage = "The Speedup Service has been started." };
                    }
                }
                catch (System.Exception) { }
            }
            return new ProblemSolutionAttemptResult() { IsFixed = false, UserTitle = Localization.QuaneTo, UserMessage = "Unable to restart Speedup Service." };
        }
    }
}
