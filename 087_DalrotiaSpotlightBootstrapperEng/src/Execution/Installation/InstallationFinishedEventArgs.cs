/*
 * Event data for a finished installation: the context that ran and its OperationResult, both
 * required to be non-null, plus whether the run was a retry, which defaults to false.
 */
using System;
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    public class InstallationFinishedEventArgs : EventArgs
    {
        public InstallationFinishedEventArgs(InstallationContext installationContext, OperationResult operationResult, bool isRetry = false)
        {
            InstallationContext = Guard.NotNull(installationContext, nameof(installationContext));
            OperationResult = Guard.NotNull(operationResult, nameof(operationResult));
            IsRetry = isRetry;
        }
        public bool IsRetry { get; }
        public InstallationContext InstallationContext { get; }
        public OperationResult OperationResult { get; }
    }
}
