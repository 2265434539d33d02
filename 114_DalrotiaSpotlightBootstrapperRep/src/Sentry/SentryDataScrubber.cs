/*
 * Removes user.username, the top-level server_name and contexts.device.name from a Sentry event's
 * JSON, then writes it out without indentation. If parsing or any removal throws, the original
 * string is returned unchanged.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpRaven.Logging;

namespace Dalrotia.Spotlight.Bootstrapper.ReportingTool.Sentry
{
    internal class SentryDataScrubber : IScrubber
    {
        public string Scrub(string input)
        {
            try
            {
                var json = JObject.Parse(input);

                RemoveUserName(json);
                RemoveDeviceName(json);

                input = json.ToString(Formatting.None);
            }
            catch (Exception)
            {
            }

            return input;
        }

        private void RemoveUserName(JObject json)
        {
            // Removing the value's parent JProperty deletes the whole key, not only its value.
            json["user"]?["username"]?.Parent?.Remove();
        }

        private void RemoveDeviceName(JObject json)
        {
            json.Remove("server_name");
            json["contexts"]?["device"]?["name"]?.Parent?.Remove();
        }
    }
}
