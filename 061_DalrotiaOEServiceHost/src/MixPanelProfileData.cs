/*
 * Bundles the three kinds of profile changes for Mixpanel: properties to set, properties to set
 * only once, and property names to remove.
 */
namespace Dalrotia.OE.ServiceHost
{
    using System.Collections.Generic;

    public class MixPanelProfileData
    {
        /// <summary>
        /// The collections are stored as given, without copying and without null checks.
        /// </summary>
        public MixPanelProfileData(
            IDictionary<string, object> setProperties, 
            IDictionary<string, object> setOnceProperties, 
            IEnumerable<string> unsetProperties)
        {
            this.SetProperties = setProperties;
            this.SetOnceProperties = setOnceProperties;
            this.UnsetProperties = unsetProperties;
        }

        public IDictionary<string, object> SetProperties { get; private set; }

        public IDictionary<string, object> SetOnceProperties { get; private set; }

        public IEnumerable<string> UnsetProperties { get; private set; }
    }
}
