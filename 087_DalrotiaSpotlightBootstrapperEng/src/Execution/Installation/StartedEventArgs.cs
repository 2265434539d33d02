/*
 * Event data for a started installation, carrying its context; the guard rejects a null context.
 */
using System;
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    public class StartedEventArgs : EventArgs
    {
        public InstallationContext InstallationContext { get; }

        public StartedEventArgs(InstallationContext installationContext)
        {
            InstallationContext = Guard.NotNull(installationContext, nameof(installationContext));
        }
    }
}
