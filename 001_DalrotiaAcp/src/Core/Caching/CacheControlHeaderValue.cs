/*
 * Parses and formats the two Cache-Control directives the cache proxy uses, "no-cache" and
 * "max-age=N", and ignores any others. Parse and ToString round-trip them, as in "no-cache,
 * max-age=60".
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.Acp.Caching.Headers
{
    /// <summary>The Cache-Control header of an ACP request: "no-cache" and/or "max-age=N".</summary>
    public class CacheControlHeaderValue
    {
        public bool NoCache { get; set; }

        public TimeSpan? MaxAge { get; set; }

        public static CacheControlHeaderValue Parse(string value)
        {
            // Null or empty text gives no header object at all, which CacheProxy treats as
            // accepting cached answers.
            if (string.IsNullOrEmpty(value)) return null;
            var result = new CacheControlHeaderValue();
            foreach (var part in value.Split(','))
            {
                var directive = part.Trim();
                int seconds;
                // Directives match ignoring case; a non-integer max-age is skipped, and a later
                // valid max-age overrides an earlier one.
                if (directive.Equals("no-cache", StringComparison.OrdinalIgnoreCase)) result.NoCache = true;
                else if (directive.StartsWith("max-age=", StringComparison.OrdinalIgnoreCase) && int.TryParse(directive.Substring(8), out seconds))
                    result.MaxAge = TimeSpan.FromSeconds(seconds);
            }
            return result;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (NoCache) parts.Add("no-cache");
            // Fractional seconds are cut off, so 90.7 seconds prints as max-age=90.
            if (MaxAge.HasValue) parts.Add("max-age=" + (int)MaxAge.Value.TotalSeconds);
            return string.Join(", ", parts);
        }
    }
}
