/*
 * Event data for a finished uninstall: the UninstallInfo that was run and its OperationResult.
 * Both pass through Guard.NotNull in the constructor, so neither can be null.
 */
using System;
using Dalrotia.Common.Guards;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Uninstallation
{
    public class UninstallationFinishedEventArgs : EventArgs
    {
        public UninstallationFinishedEventArgs(UninstallInfo uninstallInfo, OperationResult operationResult)
        {
            UninstallInfo = Guard.NotNull(uninstallInfo, nameof(uninstallInfo));
            OperationResult = Guard.NotNull(operationResult, nameof(operationResult));
        }

        public UninstallInfo UninstallInfo { get; }

        public OperationResult OperationResult { get; }
    }
}
