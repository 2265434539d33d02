using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.Spotlight.Bootstrapper.Shared.Integrity
{
    /// <summary>
    /// Computes the set of host directories that a bootstrapper operation is allowed
    /// to touch.
    ///
    /// Allowed roots:
    ///  1. AppDomain.BaseDirectory — the folder containing the running entry assembly.
    ///  2. Assembly.GetExecutingAssembly().Location directory — the folder containing
    ///     the executing code itself.
    ///  3. ProgramFiles (and ProgramFiles(x86)) — the canonical install target.
    ///  4. ProgramData and AppData (Roaming and Local).
    ///  5. Temp.
    /// </summary>
    internal static class PathAllowList
    {
        /// <summary>
        /// Matches by string prefix only, so the caller must pass an already-normalized full path;
        /// relative paths or ".." segments are not resolved here.
        /// </summary>
        public static bool IsWithinAllowedRoots(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath)) return false;

            foreach (var rawRoot in GetAllowedRoots())
            {
                // ProgramFiles(x86) is unset on 32-bit Windows, so null roots are skipped rather
                // than treated as matching everything.
                if (string.IsNullOrEmpty(rawRoot)) continue;

                string root;
                try
                {
                    // Trailing separators are trimmed so "C:\Temp\" and "C:\Temp" compare alike
                    // and the separator can be re-added below.
                    root = Path.GetFullPath(rawRoot).TrimEnd(
                        Path.DirectorySeparatorChar,
                        Path.AltDirectorySeparatorChar);
                }
                catch
                {
                    continue;
                }

                // A root that trims to nothing would make every path match, so it is skipped.
                if (root.Length == 0) continue;

                // Requiring the separator after the root keeps "C:\TempOther" from matching the
                // root "C:\Temp"; the root itself also matches.
                if (!fullPath.Equals(root, StringComparison.OrdinalIgnoreCase)
                    && !fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        private static IEnumerable<string> GetAllowedRoots()
        {
            yield return AppDomain.CurrentDomain.BaseDirectory;

            // Location is empty for assemblies loaded from bytes, so this root is added only when
            // a file path exists.
            var execAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            if (execAssembly != null && !string.IsNullOrEmpty(execAssembly.Location))
            {
                yield return Path.GetDirectoryName(execAssembly.Location);
            }

            yield return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            yield return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            yield return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            yield return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            yield return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            yield return Path.GetTempPath();
        }
    }
}
