/*
 * Maps resource locations to cache lifetimes and dependency lists read from a JSON file. The file
 * is read on the first GetSettings and the result kept for the provider's lifetime, so later edits
 * to the file are not seen. Each lookup picks the matching configured location with the longest
 * BasePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack.Text;

namespace Dalrotia.Acp.Caching.Configuration
{
    /// <summary>Which locations are cached, for how long, and which other locations' changes clear them.</summary>
    public interface IConfiguration
    {
        /// <summary>The settings of the most specific configured location that the location lies under; null when it is not cached.</summary>
        CacheSettings GetSettings(ResourceLocation location);
    }

    public class CacheSettings
    {
        public ResourceLocation Location { get; set; }

        public TimeSpan MaxAge { get; set; }

        public List<ResourceLocation> DependsOn { get; set; }
    }

    /// <summary>
    /// Reads the cache configuration from a JSON file once:
    /// {"resources":[{"host":"backend","path":"/v2/apps","max_age":3600,"depends_on":[{"host":"backend","path":"/v2/licenses"}]}]}.
    /// A missing or unreadable file caches nothing.
    /// </summary>
    public class FileBasedConfigurationProvider : IConfiguration
    {
        /// <summary>
        /// Lazy keeps construction off the disk; its default mode also loads only once when several
        /// threads ask together.
        /// </summary>
        private readonly Lazy<List<CacheSettings>> settings;

        public FileBasedConfigurationProvider(string path)
        {
            settings = new Lazy<List<CacheSettings>>(() => Load(path));
        }

        public CacheSettings GetSettings(ResourceLocation location)
        {
            // With /v2 and /v2/apps both configured, a location matching both gets the /v2/apps
            // settings; the result is null when none match.
            return settings.Value.Where(s => s.Location.CheckMatch(location)).OrderByDescending(s => s.Location.BasePath.Length).FirstOrDefault();
        }

        private static List<CacheSettings> Load(string path)
        {
            try
            {
                // A missing file, a read error or malformed JSON falls to the catch and yields an
                // empty list.
                var file = JsonSerializer.DeserializeFromString<ConfigurationFile>(File.ReadAllText(path));
                // Entries lacking a host or path are dropped; a missing max_age reads as 0, a zero
                // lifetime, and missing depends_on as an empty list.
                return (file?.Resources ?? new List<ResourceEntry>())
                    .Where(r => !string.IsNullOrEmpty(r.Host) && !string.IsNullOrEmpty(r.Path))
                    .Select(r => new CacheSettings
                    {
                        Location = new ResourceLocation(r.Host, r.Path),
                        MaxAge = TimeSpan.FromSeconds(r.MaxAge),
                        DependsOn = r.DependsOn ?? new List<ResourceLocation>()
                    })
                    .ToList();
            }
            catch (Exception)
            {
                return new List<CacheSettings>();
            }
        }

        [DataContract]
        public class ConfigurationFile
        {
            [DataMember(Name = "resources")]
            public List<ResourceEntry> Resources { get; set; }
        }

        [DataContract]
        public class ResourceEntry
        {
            [DataMember(Name = "host")]
            public string Host { get; set; }

            [DataMember(Name = "path")]
            public string Path { get; set; }

            [DataMember(Name = "max_age")]
            public int MaxAge { get; set; }

            /// <summary>
            /// Read straight into ResourceLocation values, given as host and path objects as in the
            /// example above.
            /// </summary>
            [DataMember(Name = "depends_on")]
            public List<ResourceLocation> DependsOn { get; set; }
        }
    }
}
