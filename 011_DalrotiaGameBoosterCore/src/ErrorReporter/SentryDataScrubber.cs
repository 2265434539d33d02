/*
 * Rewrites each Sentry event's JSON so that it carries no user name or machine name and names the
 * user by the device id instead. Filter parses the payload, applies the three edits in order and
 * serializes the result back. If parsing fails, the input is returned unchanged, and each edit
 * swallows its own errors so that the others still run.
 */
using System;

using Dalrotia.GameBooster.Core.CommonUtils;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SharpRaven.Logging;

namespace Dalrotia.GameBooster.Core.ErrorReporter
{
    public class SentryDataScrubber : IFilter
    {
        public string Filter(string input)
        {
            try
            {
                var srcPayload = JObject.Parse(input);

                RemoveUserName(srcPayload);
                RemoveDeviceName(srcPayload);
                AddDeviceIdAsUserId(srcPayload);

                input = srcPayload.ToString(Formatting.None);
            }
            catch (Exception)
            { }

            return input;
        }

        private void RemoveDeviceName(JObject json)
        {
            try
            {
                if (json.ContainsKey("server_name"))
                    json.Remove("server_name");

                if( json.ContainsKey("contexts"))
                {
                    // Removing the parent drops the whole "name" property rather than only its
                    // value; a missing level stops the chain at the null-conditional.
                    json["contexts"]?["device"]?["name"]?.Parent?.Remove();
                }
            }
            catch (Exception)
            {}
        }

        private void RemoveUserName(JObject json)
        {
            try
            {
                if (json.ContainsKey("user"))
                {
                    json["user"]?["username"]?.Parent?.Remove();
                }
            }
            catch (Exception)
            { }
        }

        private void AddDeviceIdAsUserId(JObject json)
        {
            try
            {
                if (json["user"] is JObject user)
                    user["id"] = DeviceId.Get(); // was SentryId.Get(): GameBooster names this id DeviceId
            }
            catch (Exception)
            { }
        }

    }
}
