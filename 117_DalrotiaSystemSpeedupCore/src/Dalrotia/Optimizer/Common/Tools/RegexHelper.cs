// Wildcard matching of names for the cleanup rules (095 VFS) and the Optimizer's file system items, declared nowhere.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dalrotia.Optimizer.Common.Tools
{
    public static class RegexHelper
    {
        /// <summary>A whole-name, case-insensitive pattern: * is any run of characters, ? one character.</summary>
        public static Regex WildcardToRegex(string wildcard) =>
            new Regex("^" + Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>True when the name matches one of the patterns and none of the exclusions.</summary>
        public static bool MatchName(string name, List<Regex> patterns, List<Regex> exclusions) =>
            patterns.Any(p => p.IsMatch(name)) && !exclusions.Any(p => p.IsMatch(name));
    }
}
