/*
 * Produces a new random GUID on each call, behind IGuidFactory so that it can be injected.
 */
using System;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.Helpers
{
    [ExportEx(typeof(IGuidFactory))]
    internal class GuidFactory : IGuidFactory
    {
        public Guid Create()
        {
            return Guid.NewGuid();
        }
    }
}
