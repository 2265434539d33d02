/*
 * Finds which mounted disk image the running installer was started from. It runs hdiutil info
 * -plist and hands the text output to HdiUtilInfoParser. It then matches the process's executable
 * path against the parsed images: first by mount-point prefix, then by looking for the same
 * app-relative path on volumes whose mount point starts with the installer volume prefix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Dalrotia.Connect.Installer
{
    public static class HdiUtil
    {
        /// <summary>
        /// Upper bound in milliseconds that GetHdiUtilInfo waits for hdiutil to exit, set to 10000
        /// (10 seconds) in the static constructor.
        /// </summary>
        private static readonly int HdiUtilTimeoutMs;
        private static readonly string HdiUtilProcessName;

        static HdiUtil()
        {
            HdiUtilTimeoutMs = 10000;
            HdiUtilProcessName = "hdiutil";
        }

        public static List<DiskImageInfo> GetDiskImageInfos()
        {
            var rawDiskImageInfo = GetHdiUtilInfo();
            return HdiUtilInfoParser.FromString(rawDiskImageInfo);
        }

        public static DiskImageInfo GetProcessDiskImage()
        {
            var processPath = Process.GetCurrentProcess().MainModule.FileName;
            var diskImageInfos = GetDiskImageInfos();
            // The file-name lookup runs only when no mount point prefixes the executable path, and
            // the result is null when both lookups find nothing.
            return GetDiskImageBasedOnPath(processPath, diskImageInfos) ??
                    GetDiskImageBasedOnFileName(processPath, diskImageInfos);
        }
        private static DiskImageInfo GetDiskImageBasedOnPath(string processPath, List<DiskImageInfo> diskImageInfos)
        {
            foreach (var diskImageInfo in diskImageInfos)
            {
                if (processPath.StartsWith(diskImageInfo.MountPoint.AppendDirectorySeparator(), StringComparison.InvariantCulture))
                {
                    return diskImageInfo;
                }
            }
            return null;
        }

        private static DiskImageInfo GetDiskImageBasedOnFileName(string processPath, List<DiskImageInfo> diskImageInfos)
        {
            var appSubPath = GetAppSubPath(processPath);
            foreach (var diskImageInfo in diskImageInfos)
            {
                // Only installer volumes count, including numbered duplicates such as "Dalrotia
                // Installer 1".
                if (diskImageInfo.MountPoint.StartsWith("/Volumes/Dalrotia Installer", StringComparison.InvariantCulture)
                    && File.Exists(diskImageInfo.MountPoint.RemoveDirectorySeparator() + appSubPath))
                {
                    return diskImageInfo;
                }
            }
            return null;
        }

        private static string GetAppSubPath(string fullPath)
        {
            // Walks separators from the end of the path and returns the tail starting at the
            // separator before the innermost segment ending in .app, so
            // /Volumes/X/Setup.app/Contents/MacOS/Setup gives /Setup.app/Contents/MacOS/Setup;
            // null when no segment ends in .app.
            var start = fullPath.Length;
            do
            {
                var end = fullPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar, start - 1);
                if (fullPath.Substring(end + 1, start - end - 1).EndsWith(".app", StringComparison.InvariantCultureIgnoreCase))
                {
                    return fullPath.Substring(end);
                }
                start = end;
            } while (start > 0);
            return null;
        }

        private static string GetHdiUtilInfo()
        {
            var process = new Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    FileName = HdiUtilProcessName,
                    Arguments = "info -plist"
                }
            };
            process.Start();
            // Waits at most HdiUtilTimeoutMs, then reads everything hdiutil wrote to standard
            // output.
            process.WaitForExit(HdiUtilTimeoutMs);
            return process.StandardOutput.ReadToEnd();
        }
    }
}
