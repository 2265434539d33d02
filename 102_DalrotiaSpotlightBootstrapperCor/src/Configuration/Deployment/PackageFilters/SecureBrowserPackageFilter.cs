/*
 * Decides whether to skip the browser package, using the injected install decision read on every
 * call.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIoc;
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(IPackageFilter))]
    public class SecureBrowserPackageFilter : IPackageFilter
    {
        public string PackageId => "browser";

        private readonly IInstallDecision _installDecision;

        public SecureBrowserPackageFilter(IInstallDecision installDecision)
        {
            _installDecision = installDecision;
        }

        public bool ShouldSkip(PackageInfo packageInfo)
        {
            var state = _installDecision.Get();
            // Besides an explicit Skip, any value outside the defined InstallBehavior members,
            // such as an arbitrary integer cast to the enum, is treated as skip.
            return state == InstallBehavior.Skip || !Enum.IsDefined(typeof(InstallBehavior), state);
        }
    }
}
