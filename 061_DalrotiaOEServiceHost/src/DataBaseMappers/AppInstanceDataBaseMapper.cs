/*
 * Builds an expression predicate over cached app-instance entries from an optional filter string.
 * An empty or null filter matches every entry. Otherwise the parsed filter must be exactly one
 * device term, exactly one service term, or one of each, and any other combination matches
 * nothing. The two helpers compare against the ids of the resource's device relationships and
 * against its service attribute.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Dalrotia.Acp;
using Dalrotia.Acp.Caching.SmartCache;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.DataBaseMappers
{
    public class AppInstanceDataBaseMapper : DataBaseMapper<AppInstance>
    {
        public override Expression<Func<SmartCacheEntry<AppInstance>, bool>> GetAll(string filter)
        {
            if(string.IsNullOrEmpty(filter))
            {
                return instance => true;
            }

            var parsedFilter = AcpRequestParameterParser.Parse(filter);

            var deviceFilter = parsedFilter.Find(f => f.Property.Equals("device"));
            
            // Both "app.service" and "service" count as the service term. With both present and no
            // device term, Count is 2, so none of the branches match and the result is false.
            var serviceFilter = parsedFilter.Find(f => f.Property.Equals("app.service") || f.Property.Equals("service"));

            // device and service
            if (deviceFilter != null && serviceFilter != null && parsedFilter.Count == 2)
            {
                return instance => CheckServiceId(instance, serviceFilter.Value) && CheckDeviceId(instance, deviceFilter.Value);
            }
            
            // only device
            if (deviceFilter != null && parsedFilter.Count == 1)
            {
                return instance => CheckDeviceId(instance, deviceFilter.Value);
            }

            // only service
            if (serviceFilter != null && parsedFilter.Count == 1)
            {
                return instance => CheckServiceId(instance, serviceFilter.Value);
            }


            // return false per default
            return instance => false;
        }

        private bool CheckDeviceId(SmartCacheEntry<AppInstance> instance, string deviceId)
        {
            // A null anywhere in the chain yields null, and comparing with true turns that into
            // false instead of throwing. One related device with a matching id is enough.
            return instance.Resource?.GetRelationships("device")?.Data?.Any(item => item?.Id == deviceId) == true;
        }
        private bool CheckServiceId(SmartCacheEntry<AppInstance> instance, string serviceId)
        {
            return instance.Resource?.Attributes?.Service == serviceId;
        }
    }
}
