/*
 * Pairs a package with the event data from its finished download. Context has a public setter and
 * stays null until it is assigned later.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

    internal sealed class PendingInstallation
    {
        public InstallationContext Context { get; set; }
        public ApplicationPackageInfo Package { get; }
        public FinishedEventArgs DownloadFinishedArgs { get; }

        public PendingInstallation(ApplicationPackageInfo package, FinishedEventArgs downloadFinishedArgs)
        {
            Package = package;
            DownloadFinishedArgs = downloadFinishedArgs;
        }
    }
}
