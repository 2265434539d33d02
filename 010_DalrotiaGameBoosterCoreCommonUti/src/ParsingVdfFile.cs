// Reads Valve's text key-value files (libraryfolders.vdf, appmanifest_*.acf); missing from the first commit.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public static class ParsingVdfFile
    {
        private static readonly Regex Pair = new Regex(@"""((?:[^""\\]|\\.)*)""[ \t]+""((?:[^""\\]|\\.)*)""");

        /// <summary>Every "key" "value" pair of the file at any depth, first one wins; values are unescaped.</summary>
        public static Dictionary<string, string> PARSEVDF(string fileName)
        {
            var result = new Dictionary<string, string>();
            foreach (Match m in Pair.Matches(File.ReadAllText(fileName)))
            {
                if (!result.ContainsKey(m.Groups[1].Value))
                    result[m.Groups[1].Value] = Regex.Unescape(m.Groups[2].Value);
            }
            return result;
        }
    }
}
