/*
 * Declares three ways to get a DeploymentInfo: a parameterless default, one built from a given set
 * of package ids, and an unfiltered variant.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Properties;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIoc.Attributes;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public interface IDeploymentInfoCreator
    {
        DeploymentInfo CreateDeploymentInfo();
        /// <summary>
        /// Takes the ids as any IEnumerable, so callers can pass a list, an array or a query.
        /// </summary>
        DeploymentInfo CreateForPackageIds(IEnumerable<string> packageIds);
        DeploymentInfo CreateUnfiltered();
    }

    // IPackageInfoCreator: one copy, in PackageInfoCreators/IPackageInfoCreator.cs (the interface the newest creators implement).
}
