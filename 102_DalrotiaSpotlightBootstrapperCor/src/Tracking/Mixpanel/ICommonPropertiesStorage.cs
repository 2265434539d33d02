/*
 * Saves the common tracking properties as a dictionary and loads them back.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel
{
    using System.Collections.Generic;

    public interface ICommonPropertiesStorage
    {
        void Save(IDictionary<string, object> properties);

        IDictionary<string, object> Load();
    }
}
