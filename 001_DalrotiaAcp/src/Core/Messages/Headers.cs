/*
 * A header dictionary for ACP messages. Names compare without regard to case, repeated values are
 * joined, and Cache-Control has typed access.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Acp.Caching.Headers;

namespace Dalrotia.Acp.Messages
{
    /// <summary>Message headers; names compare case-insensitively, Append joins repeated values with ", ".</summary>
    public class Headers : Dictionary<string, string>
    {
        public Headers() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public Headers(IDictionary<string, string> headers) : this()
        {
            if (headers == null) return;
            // Copying goes through the indexer, so a later key that differs only in case
            // overwrites an earlier one.
            foreach (var header in headers) this[header.Key] = header.Value;
        }

        public void Append(string name, string value)
        {
            string current;
            // For example, Append("Vary","a") followed by Append("Vary","b") stores "a, b". An
            // empty current value is replaced, not joined.
            this[name] = TryGetValue(name, out current) && !string.IsNullOrEmpty(current) ? current + ", " + value : value;
        }

        public string Get(string name)
        {
            string value;
            return TryGetValue(name, out value) ? value : null;
        }

        public CacheControlHeaderValue CacheControl
        {
            // The header is parsed on every read, so changes to the returned object are not stored
            // until it is assigned back.
            get { return CacheControlHeaderValue.Parse(Get("Cache-Control")); }
            set
            {
                // Assigning null removes the header instead of storing an empty value.
                if (value == null) Remove("Cache-Control");
                else this["Cache-Control"] = value.ToString();
            }
        }
    }
}
