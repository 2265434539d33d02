using System;
using System.Runtime.Serialization;

namespace Dalrotia.Acp
{
    /// <summary>
    /// Host plus path of an ACP resource, e.g. launcher + "/apps?filter[usersid]=S-1".
    /// Routing compares the path without its query; equality compares host and full path.
    /// </summary>
    [DataContract]
    public class ResourceLocation : IEquatable<ResourceLocation>
    {
        public ResourceLocation()
        {
        }

        public ResourceLocation(string host, string path)
        {
            Host = host;
            Path = path;
        }

        [DataMember(Name = "host")]
        public string Host { get; set; }

        [DataMember(Name = "path")]
        public string Path { get; set; }

        /// <summary>The path without its query, e.g. "/apps" for "/apps/1?x=y" gives "/apps/1".</summary>
        public string BasePath
        {
            get
            {
                if (Path == null) return null;
                var index = Path.IndexOf('?');
                return index < 0 ? Path : Path.Substring(0, index);
            }
        }

        public string Query
        {
            get
            {
                var index = Path == null ? -1 : Path.IndexOf('?');
                return index < 0 ? string.Empty : Path.Substring(index + 1);
            }
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Host) && !string.IsNullOrEmpty(Path) && Path.StartsWith("/");
        }

        /// <summary>
        /// True when <paramref name="other"/> lies under this location: same host, and its path is this
        /// path or a sub path of it ("/apps" matches "/apps/1"); a query on this location must be
        /// the same on the other one.
        /// </summary>
        public bool CheckMatch(ResourceLocation other)
        {
            if (other == null || !string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (!IsSubPath(BasePath, other.BasePath))
            {
                return false;
            }

            return Query.Length == 0 || Query == other.Query;
        }

        /// <summary>Length of the matched base path, used to prefer the most specific registration.</summary>
        internal static bool IsSubPath(string basePath, string path)
        {
            if (basePath == null || path == null) return false;
            basePath = basePath.TrimEnd('/');
            return string.Equals(path.TrimEnd('/'), basePath, StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith(basePath + "/", StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(ResourceLocation other)
        {
            return !ReferenceEquals(other, null)
                   && string.Equals(Host, other.Host, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ResourceLocation);
        }

        public override int GetHashCode()
        {
            return ((Host ?? string.Empty).ToLowerInvariant() + "|" + (Path ?? string.Empty).ToLowerInvariant()).GetHashCode();
        }

        public static bool operator ==(ResourceLocation left, ResourceLocation right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(ResourceLocation left, ResourceLocation right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return Host + Path;
        }
    }
}
