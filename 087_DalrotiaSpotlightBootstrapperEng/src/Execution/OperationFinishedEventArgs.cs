/*
 * Adds to operation event data the finished operation's result, which Guard.NotNull requires to be
 * non-null, and an IsRetry flag that defaults to false when the caller omits it.
 */
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution
{
    public class OperationFinishedEventArgs : OperationEventArgs
    {
        public OperationResult OperationResult { get; }

        public bool IsRetry { get; }

        public OperationFinishedEventArgs(ApplicationPackageInfo packageInfo, OperationResult operationResult, bool isRetry = false)
            : base(packageInfo)
        {
            OperationResult = Guard.NotNull(operationResult, nameof(operationResult));
            IsRetry = isRetry;
        }
    }
}
