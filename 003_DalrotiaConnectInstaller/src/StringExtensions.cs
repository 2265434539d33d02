/*
 * Adds or strips the platform directory separator at the end of a path string.
 */
using System;
using System.IO;

namespace Dalrotia.Connect.Installer
{
    public static class StringExtensions
    {
        /// <summary>
        /// Adds exactly one separator when missing: "/tmp" becomes "/tmp/", "/tmp/" stays.
        /// </summary>
        public static string AppendDirectorySeparator(this string path) =>
            path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? path : path + Path.DirectorySeparatorChar;

        /// <summary>
        /// Strips every trailing separator: "/tmp//" becomes "/tmp", and "/" becomes an empty
        /// string.
        /// </summary>
        public static string RemoveDirectorySeparator(this string path) => path.TrimEnd(Path.DirectorySeparatorChar);
    }
}
