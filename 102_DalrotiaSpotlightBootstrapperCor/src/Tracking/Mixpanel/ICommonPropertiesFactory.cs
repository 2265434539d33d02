/*
 * Creates a dictionary of the common tracking properties.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel
{
    using System.Collections.Generic;

    public interface ICommonPropertiesFactory
    {
        IDictionary<string, object> Create();
    }
}
