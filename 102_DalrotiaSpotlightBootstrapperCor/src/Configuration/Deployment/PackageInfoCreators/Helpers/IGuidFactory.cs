/*
 * Internal contract that hands out a Guid on each Create call.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.Helpers
{
    internal interface IGuidFactory
    {
        Guid Create();
    }
}
