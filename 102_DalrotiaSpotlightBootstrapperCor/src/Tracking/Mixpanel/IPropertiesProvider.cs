/*
 * Returns a dictionary of tracking properties keyed by name.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel
{
    using System.Collections.Generic;

    public interface IPropertiesProvider
    {
        IDictionary<string, object> GetProperties();
    }
}
