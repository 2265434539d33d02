/*
 * Treats registry key paths as equal when their segment after the last backslash matches,
 * case-sensitively; e.g. "A\B\C" equals "C". A null key throws on Split.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore
{
    public class BrowserRegKeyComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return GetBrowserFromRegKey(x).Equals(GetBrowserFromRegKey(y));
        }

        public int GetHashCode(string obj)
        {
            // Hashing the same last segment keeps GetHashCode consistent with Equals.
            return GetBrowserFromRegKey(obj).GetHashCode();
        }

        private string GetBrowserFromRegKey(string regKey)
        {
            var split = regKey.Split(new[] {'\\'});
            return split[split.Length - 1];
        }
    }
}
