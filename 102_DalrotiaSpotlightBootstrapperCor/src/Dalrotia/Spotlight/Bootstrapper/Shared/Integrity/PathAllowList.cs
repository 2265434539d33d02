using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Dalrotia.Spotlight.Bootstrapper.Shared.Integrity
{
    /// <summary>
    /// Checks whether a path lies inside one of a fixed set of trusted locations.
    /// </summary>
    internal static class PathAllowList
    {
        /// <summary>
        /// Returns true when the path equals or lies below one of the trusted roots:
        /// the host application folder, the assembly folder, ProgramFiles,
        /// ProgramFiles(x86), ProgramData, AppData, LocalAppData and the temp folder.
        /// Unset roots are skipped.
        /// </summary>
        public static bool IsWithinAllowedRoots(string fullPath)
        {
            // Null or empty input is never treated as allowed.
            if (string.IsNullOrEmpty(fullPath))
                return false;

            foreach (var root in GetAllowedRoots())
            {
                // Unset roots, such as ProgramFiles(x86) on a 32-bit system, are skipped.
                if (string.IsNullOrEmpty(root))
                    continue;

                string normalisedRoot;
                // A malformed root makes GetFullPath throw; that root is skipped instead of
                // failing the whole check.
                try
                {
                    // Trailing separators are removed so the comparison below adds exactly one.
                    // Example: "C:\Temp\" becomes "C:\Temp".
                    normalisedRoot = Path.GetFullPath(root)
                        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }
                catch
                {
                    continue;
                }

                // A root that trims to nothing would make every path starting with a separator
                // match, so it is skipped.
                if (normalisedRoot.Length == 0)
                    continue;

                // Exact-root match OR strict subfolder match — never prefix.
                if (fullPath.Equals(normalisedRoot, StringComparison.OrdinalIgnoreCase))
                    return true;

                // The separator prevents sibling matches: with root "C:\Temp", "C:\TempEvil\x"
                // fails and "C:\Temp\x" passes. fullPath is compared as given and is not
                // normalised here, so callers must pass a full path.
                if (fullPath.StartsWith(normalisedRoot + Path.DirectorySeparatorChar,
                        StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Roots are produced lazily and re-read on every call, so changes to the environment are
        /// picked up.
        /// </summary>
        private static IEnumerable<string> GetAllowedRoots()
        {
            // Host application folder.
            yield return AppDomain.CurrentDomain.BaseDirectory;

            // The assembly's own folder.
            var asm = Assembly.GetExecutingAssembly();
            // Location can be empty for assemblies loaded from bytes; that root is then left out.
            if (asm is not null && !string.IsNullOrEmpty(asm.Location))
            {
                yield return Path.GetDirectoryName(asm.Location);
            }

            // Standard Windows install locations.
            yield return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Read from the environment variable because it is absent on 32-bit Windows, which
            // yields null and is skipped.
            yield return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            yield return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            yield return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            yield return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            yield return Path.GetTempPath();
        }
    }
}
