/*
 * Wraps a JSON object as a resource and exposes its Id and its status and about sections as views
 * over that same JObject. An instance is built either around an existing object or from a numeric
 * id. With an id, a fresh object gets the id plus an empty nested metadata skeleton.
 */
using Dalrotia.VPN.Core.Win;
using Dalrotia.VPN.Core;
using Newtonsoft.Json.Linq;

namespace Dalrotia.VpnService
{
    public class AppInstance: IResource
    {
        private readonly JObject _jsonObject;

        public AppInstance(JObject jsonObject)
        {
            _jsonObject = jsonObject;
        }

        public AppInstance(long id) : this(new JObject())
        {
            JsonObject["_mixpanelMetadata"] = new JObject
            {
                ["_mixpanelToken"] = new JObject
                {
                    ["_properties"] = new JObject()
                }
            };
            JsonObject["Id"] = (JToken)id;
        }

        public JObject JsonObject
        {
            get { return _jsonObject; }
        }

        public JToken Status
        {
            // SelectToken returns null when AppStatus is absent.
            get { return JsonObject.SelectToken("AppStatus"); }
        }

        public JToken About
        {
            get { return JsonObject.SelectToken("AppAbout"); }
        }

        public long Id
        {
            // Throws when Id is missing or can't be converted to long.
            get { return (long)(JToken)JsonObject["Id"]; }
        }
    }
}
