using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpRaven.Logging;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Common.ErrorReporter
{
    /// <summary>
    ///     Used to "anonymize" certain keys in the json content before uploading it to Sentry.
    /// </summary>
    public class SentryDataScrubber : IFilter
    {
        /// <summary>
        ///     Implements the IFilter interface to remove privacy related content.
        /// </summary>
        /// <param name="input">
        ///     The json content to check.
        /// </param>
        /// <returns>
        ///     The filtered json content.
        /// </returns>
        public string Filter(string input)
        {
            // Any parse or edit failure returns the original input unchanged, so a report that is
            // not valid JSON is sent without scrubbing.
            try
            {
                var json = JObject.Parse(input);
                RemoveUserName(json);
                RemoveDeviceName(json);
                AddSentryIdAsUserId(json);
                // Formatting.None keeps the scrubbed payload on one line, as the unfiltered input
                // would be.
                input = json.ToString(Formatting.None);
            }
            catch (Exception)
            {
            }

            return input;
        }

        /// <summary>
        ///     Remove all keys that contain device names.
        /// </summary>
        /// <param name="json">
        ///     The json content to check.
        /// </param>
        private void RemoveDeviceName(JObject json)
        {
            try
            {
                if (json.ContainsKey("server_name"))
                    json.Remove("server_name");

                // Each step of the chain is null-conditional, so a missing device or name node
                // leaves the document as it is.
                if (json.ContainsKey("contexts"))
                    json["contexts"]?["device"]?["name"]?.Parent?.Remove();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     Remove all keys that contain user names.
        /// </summary>
        /// <param name="json">
        ///     The json content to check.
        /// </param>
        private void RemoveUserName(JObject json)
        {
            try
            {
                // Parent of the value is the "username" property, so removing it drops both key
                // and value.
                if (json.ContainsKey("user"))
                    json["user"]?["username"]?.Parent?.Remove();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only replaces the id when a "user" object already exists; no user node is created.
        /// </summary>
        private void AddSentryIdAsUserId(JObject json)
        {
            try
            {
                var user = json["user"] as JObject;
                if (user != null)
                    user["id"] = SentryId.Get();
            }
            catch (Exception)
            {
            }
        }
    }
}
