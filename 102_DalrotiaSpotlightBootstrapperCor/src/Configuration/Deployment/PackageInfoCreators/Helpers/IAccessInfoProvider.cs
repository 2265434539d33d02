/*
 * Returns a sequence of IAccessInfo entries that describe path accessibility.
 */
using System.Collections.Generic;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.Helpers
{
    public interface IAccessInfoProvider
    {
        IEnumerable<IAccessInfo> GetInfo();
    }
}
