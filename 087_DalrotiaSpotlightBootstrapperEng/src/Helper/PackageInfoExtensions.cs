/*
 * Formats package ids for logs. An empty collection gives "none", and otherwise the ids are joined
 * by commas with no spaces, as in "A,B".
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    public static class PackageInfoExtensions
    {
        public static string ToCommaSeparatedIds<T>(this ICollection<T> packages) where T : PackageInfo
        {
            if (!packages.Any())
            {
                return "none";
            }
            return string.Join(",", packages.Select(p => p.PackageId).ToArray());
        }
    }
}
